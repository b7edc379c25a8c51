using System;
using System.IO;
using ClosedXML.Excel;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace XlsxImportExport.import
{
	/// <summary>
	/// Implements the importData.XLSX function: reads a worksheet, or a cell range of it, into an
	/// SMath matrix.
	/// </summary>
	public class XLSX
	{
		public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("importData.XLSX");
		
		public static TermInfo GetTermInfos_2()
		{
			return new TermInfo(
				SMathPrimitiveName,
				TermType.Function,
				Translator.GetString("spreadsheet_import_description_2"),
				FunctionSections.Manager,
				true,
				new ArgumentInfo[] {
					new ArgumentInfo(ArgumentSections.Symbolic),
					new ArgumentInfo(ArgumentSections.Symbolic),
				}
			);
		}
		
		public static TermInfo GetTermInfos_3()
		{
			return new TermInfo(
				SMathPrimitiveName,
				TermType.Function,
				Translator.GetString("spreadsheet_import_description_3"),
				FunctionSections.Manager,
				true,
				new ArgumentInfo[] {
					new ArgumentInfo(ArgumentSections.Symbolic),
					new ArgumentInfo(ArgumentSections.Symbolic),
					new ArgumentInfo(ArgumentSections.Symbolic),
				}
			);
		}
		
		public static TermInfo GetTermInfos_4()
		{
			return new TermInfo(
				SMathPrimitiveName,
				TermType.Function,
				Translator.GetString("spreadsheet_import_description_4"),
				FunctionSections.Manager,
				true,
				new ArgumentInfo[] {
					new ArgumentInfo(ArgumentSections.Symbolic),
					new ArgumentInfo(ArgumentSections.Symbolic),
					new ArgumentInfo(ArgumentSections.Symbolic),
					new ArgumentInfo(ArgumentSections.Symbolic),
				}
			);
		}
		
		public static bool IsSupport(Term root)
		{
			if (root.Text == SMathPrimitiveName && root.ChildCount >= 2 && root.ChildCount <= 4)
			{
				return true;
			}
			return false;
		}
		
		public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
		{
			Term[] filePath = Decision.Preprocessing(args[0], ref context);
			Term[] sheetName = Decision.Preprocessing(args[1], ref context);
			Term[] fromCell = root.ChildCount<3 ? null : Decision.Preprocessing(args[2], ref context);
			// With three arguments the end cell repeats the start cell, so the third argument is
			// either one cell or a whole "A1:C3" range.
			Term[] toCell = root.ChildCount<4 ? fromCell : Decision.Preprocessing(args[3], ref context);
			
			result = import(filePath, sheetName, fromCell, toCell, context);
			
			return true;
		}
		
		public static Term[] import(Term[] filePath, Term[] sheetName, Term[] fromCell, Term[] toCell, Store context)
		{
			List<Term> terms = new List<Term>();
			
			// Surrounding double quotes of the string arguments are trimmed before use as path and
			// sheet name.
			string fileName = Converter.ToString(filePath).Trim(new char[]{'\"'});
			string itemWorkSheet = Converter.ToString(sheetName).Trim(new char[]{'\"'});
			
			// See "File is locked" issue about this condition @ https://github.com/ClosedXML/ClosedXML/issues/579
			bool isFileLocked = File.Exists(fileName) && SharedFunctions.IsFileLocked(fileName);
			string tempFile;
			
			if (isFileLocked)
			{
				// As is, plugin fails if XLSX file is used by another process (e.g. MS Excel).
				// Create a temporary workaround copying the file in disk for opening it
				tempFile = Path.Combine(Path.GetTempPath(), "tmp_" + Path.GetFileName(fileName));
				// Overwrites any earlier temp copy of the same name.
				File.Copy(fileName, tempFile, true);
				fileName = tempFile;
			}
			
			var workbook = new XLWorkbook(fileName);
			var worksheet = workbook.Worksheet(itemWorkSheet);
			
			// The workbook is already loaded, and fileName now names the temp copy, so only the
			// copy is deleted, never the source file.
			if (isFileLocked) File.Delete(fileName);
			
			int iniRow, endRow, iniCol, endCol;
			
			
			if (fromCell == null)
			{
				// Check whether the worksheet is empty
				if (worksheet.IsEmpty())
				{
					throw new Exception(Translator.GetString("spreadsheet_error_data"));
				}
				
				// Determine ranges where there is significant data
				iniRow = 1;
				iniCol = 1;
				endRow = worksheet.LastRowUsed().RangeAddress.LastAddress.RowNumber;
				endCol = worksheet.LastColumnUsed().RangeAddress.LastAddress.ColumnNumber;
			}
			else {
				string fromCellText = Converter.ToString(fromCell);
				string toCellText = Converter.ToString(toCell);
				
				// Only split when the end cell defaulted to the start cell; two explicit arguments
				// are taken as single cells.
				if (toCellText == fromCellText && fromCellText.Contains(":"))
				{
					// A single argument holding a whole cell range, e.g. "A1:C3"
					string[] tags = fromCellText.Split(':');
					fromCellText = tags[0];
					toCellText = tags[1];
				}
				
				int[] iniCoord = SharedFunctions.spreadsheetCellTag2num(fromCellText);
				int[] endCoord = SharedFunctions.spreadsheetCellTag2num(toCellText);
				
				// Min/Max normalise the corners, so "C3:A1" reads the same block as "A1:C3".
				iniRow = System.Math.Min(iniCoord[0],endCoord[0]);
				iniCol = System.Math.Min(iniCoord[1],endCoord[1]);
				endRow = System.Math.Max(iniCoord[0],endCoord[0]);
				endCol = System.Math.Max(iniCoord[1],endCoord[1]);
			}
			
			// Calculate rows and columns of the selection
			int nRows = 1 + (endRow-iniRow);
			int nCols = 1 + (endCol-iniCol);
			
			
			// Read data into an array
			string[] elements = new string[ nRows * nCols ];
			int iElement = 0;
			
			for (int iRow = iniRow; iRow <= endRow; iRow++) {
				for (int iCol = iniCol; iCol <= endCol; iCol++) {
					string element = null;
					
					// CHECKING POSSIBLE DATA TYPES
					
					if (worksheet.Cell(iRow, iCol).DataType == XLDataType.Number) {
						// Numeric from scientific notation
						element = worksheet.Cell(iRow, iCol).Value.ToString();
						
						//https://smath.info/wiki/Input_format.html#About_decimal_separators
						element = element.Replace('.', GlobalParams.DecimalSymbol);
						element = element.Replace("E-", "*10^-");
						element = element.Replace("E+", "*10^");
					}
					else if ( worksheet.Cell(iRow, iCol).FormulaA1 != "" ) {
						// Formulaic cells since there is a formula code within the cell
						if ( worksheet.Cell(iRow, iCol).FormulaA1.StartsWith("\"") && worksheet.Cell(iRow, iCol).FormulaA1.EndsWith("\"") ) {
							// Formulaic text cells (before they were exported from SMath)
							element = worksheet.Cell(iRow, iCol).FormulaA1;
							element = element.Replace("\"","");
							if (GlobalParams.ArgumentsSeparator != '.') {
								element = element.Replace(',', GlobalParams.ArgumentsSeparator);
								element = element.Replace('.', GlobalParams.DecimalSymbol);
							}
							else {
								element = element.Replace('.', GlobalParams.DecimalSymbol);
								element = element.Replace(',', GlobalParams.ArgumentsSeparator);
							}
							// Reverses the export's escaping of quotes as two apostrophes; the
							// outer quotes were already removed above.
							element = element.Replace("''", "\"");
						}
						else {
							// Formulaic number cells (could be the result of any formula, e.g. "2+3") OR
							// Formulaic text cells written by another application, e.g MS-Excel OR
							// Formulaic text cells written by the library itself (multiline text is accepted)
							element = worksheet.Cell(iRow, iCol).CachedValue.ToString();
							// Error values such as "#N/A" are wrapped as SMath strings instead of
							// being parsed as expressions.
							if ( element.StartsWith("#") ) {
								// e.g #N/A error message
								element =  "\"" + element + "\"";
							}
							else {
								//https://smath.info/wiki/Input_format.html#About_decimal_separators
								element = element.Replace('.', GlobalParams.DecimalSymbol);
								element = element.Replace("E-", "*10^-");
								element = element.Replace("E+", "*10^");
							}
						}
					}
					else  {
						// Any other type of cell. Just pass the string
						element = worksheet.Cell(iRow, iCol).Value.ToString();
						//https://github.com/ClosedXML/ClosedXML/wiki/Formulas-and-calculations
						//Empty cells (*, not only those formulaic) have Value = 0,
						//https://stackoverflow.com/questions/14420291/closedxml-difference-getting-cells-via-range-and-accessing-worksheet-cell-direc#45438660
						
						// Fix for the above
						
						if (element == "") {
							// Empty cells become 0 so every position of the matrix still gets a
							// value.
							element = "0";
						}
						else {
							//Any text cell would give error "incompatible data types Text and ..."
							//if the element is not double-quoted
							element = "\"" + element.Replace("\"","″") + "\"";
						}
					}
					
					elements[iElement] = element;
					iElement++;
				}
			}
			
			// Pass the made-up array in a vertical vector [a,b,c,...]
			List<Term> resultTerms = new List<Term>();
			foreach (string element in elements) {
				resultTerms.AddRange(Converter.ToTerms(element));
			}
			
			// Call the SMath primitive to turn the vertical vector into a matrix
			resultTerms.AddRange(Converter.ToTerms(nRows.ToString()));
			resultTerms.AddRange(Converter.ToTerms(nCols.ToString()));
			// The argument count covers every element plus the two size arguments, e.g. 8 for a
			// 2×3 matrix.
			resultTerms.Add(new Term(Functions.Mat, TermType.Function, 2+nRows*nCols));
			
			return Decision.Preprocessing(resultTerms.ToArray(),ref context);
		}
	}
}
