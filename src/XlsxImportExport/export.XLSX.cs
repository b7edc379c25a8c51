/*
 * Writes an SMath value to a new .xlsx workbook that holds a single worksheet. LowLevelEvaluation
 * evaluates the two or three arguments and passes them to export. export runs the value through
 * SharedFunctions.sys2mat and works out its shape. It then fetches each element as text through
 * el(), sorts that text into a text, formula or plain-value cell, and saves the file. On success
 * the function returns 1, and a failed save is rethrown as a translated write error.
 */
using System;
using ClosedXML.Excel;
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;

namespace XlsxImportExport.export
{
	public class XLSX
	{
		/// <summary>
		/// Both registrations share this name, and IsSupport compares calls against it.
		/// </summary>
		public static string SMathPrimitiveName = SharedFunctions.setPrimitiveName("exportData.XLSX");

		public static TermInfo GetTermInfos_2()
		{
			return new TermInfo(
				SMathPrimitiveName,
				TermType.Function,
				Translator.GetString("spreadsheet_export_description_2"),
				FunctionSections.Manager,
				true,
				new ArgumentInfo[] {
					new ArgumentInfo(ArgumentSections.LowLevelEvaluation),
					new ArgumentInfo(ArgumentSections.Symbolic),
				}
			);
		}
		/// <summary>
		/// This form adds a third argument, the target folder, to the value and file name of the
		/// two-argument form.
		/// </summary>
		public static TermInfo GetTermInfos_3()
		{
			return new TermInfo(
				SMathPrimitiveName,
				TermType.Function,
				Translator.GetString("spreadsheet_export_description_3"),
				FunctionSections.Manager,
				true,
				new ArgumentInfo[] {
					new ArgumentInfo(ArgumentSections.LowLevelEvaluation),
					new ArgumentInfo(ArgumentSections.Symbolic),
					new ArgumentInfo(ArgumentSections.Symbolic),
				}
			);
		}
		
		public static bool IsSupport(Term root)
		{
			if (root.Text == SMathPrimitiveName)
			{
				// Only two or three arguments are accepted, matching the two TermInfo
				// registrations.
				if (root.ChildCount == 2 || root.ChildCount == 3)
				{
					return true;
				}
			}
			return false;
		}
		
		public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store context, ref Term[] result)
		{
			Term[] variable = Decision.Preprocessing(args[0], ref context);
			Term[] fileName = Decision.Preprocessing(args[1], ref context);
			// With two arguments filePath stays null, and BuildPath then receives null as the
			// folder.
			Term[] filePath = root.ChildCount==2 ? null : Decision.Preprocessing(args[2], ref context);
			
			result = export(variable, fileName, filePath, context);
			
			return true;
		}
		
		public static Term[] export(Term[] variable, Term[] fileName, Term[] filePath, Store context)
		{
			List<Term> terms = new List<Term>();
			
			variable = SharedFunctions.sys2mat(variable, context);
			
			// An element count of zero is taken to mean a scalar value.
			int totalEl = SharedFunctions.getNumOfElements(variable, context);
			
			string workSheetName = "SMath Studio Data";
			var workbook = new XLWorkbook();
			IXLWorksheet worksheet = workbook.Worksheets.Add(workSheetName);
			
			int numOfRows = 0;
			int numCols = 0;
			
			// For a single scalar (not a matrix) take exactly one cell
			if (totalEl == 0) {
				terms.AddRange(variable);
				// Stack wraps the scalar so that the loop below can read it as element (1,1).
				terms.Add(new Term(Functions.Stack, TermType.Function, 1));
				variable = Decision.Preprocessing(terms.ToArray(),ref context);
				
				numOfRows = 1;
				numCols = 1;
				totalEl = 1;
			}
			else {
				// Detecting the shape of the matrix to write
				terms.AddRange(variable);
				terms.Add(new Term(Functions.Rows, TermType.Function, 1));
				terms.Add(new Term(Functions.Eval, TermType.Function, 1));
				// Integer division gives the column count, e.g. 6 elements in 2 rows gives 3
				// columns.
				numOfRows = Convert.ToInt32(Decision.Preprocessing(terms.ToArray(),ref context)[0].ToString());
				numCols = totalEl/numOfRows;
			}
			
			// Populate the Excel dataframe
			for (int iRow = 1; iRow <= numOfRows; iRow++) {
				for (int iCol = 1; iCol <= numCols; iCol++) {
					string element = null;
					try {
						// Works well for mixed matrices (all cases included?)
						terms.Clear();
						terms.AddRange(variable);
						terms.AddRange(Converter.ToTerms(iRow.ToString()));
						terms.AddRange(Converter.ToTerms(iCol.ToString()));
						terms.Add(new Term(Functions.El, TermType.Function, 3));
						terms.Add(new Term(Functions.Eval, TermType.Function, 1));
						// The text from ToStringStandard is what decides the cell format below.
						element = Converter.ToStringStandard(Decision.Preprocessing(terms.ToArray(),ref context));
					}
					catch {
						// If above code fails (unevaluated list "[a,b]"), use symbolic calculation
						terms.Clear();
						terms.AddRange(variable);
						terms.AddRange(Converter.ToTerms(iRow.ToString()));
						terms.AddRange(Converter.ToTerms(iCol.ToString()));
						terms.Add(new Term(Functions.El, TermType.Function, 3));
						// The fallback evaluates el() symbolically, without the Eval wrapper.
						element = Converter.ToStringStandard(Decision.SymbolicCalculation(terms.ToArray(), ref context));
					}
					
					// Recognising formats
					
					if (element.StartsWith("\"")) {
						// Remove the string quotation marks
						element = element.Substring(1,element.Length-2);
						// Text values cannot be handled as above (mixture of text and formulas not supported by the library)
						worksheet.Cell(iRow,iCol).Value = element;
					}
					else if (element.Contains("(") || element.Contains("'")) {
						// Using a formulaic cell to avoid any element to be casted to text
						worksheet.Cell(iRow,iCol).FormulaA1 = "=\"" + element.Replace("\"","''") + "\"";
					}
					else {
						if (element.Contains("{")) {
							element = element.Replace("{","");
							element = element.Replace("}","");
						}
						
						// "*10^-" must be replaced first; otherwise "1.5*10^-3" would become
						// "1.5E+-3" instead of "1.5E-3", while "2*10^5" becomes "2E+5".
						if (element.Contains("*10^")) {
							element = element.Replace("*10^-","E-");
							element = element.Replace("*10^", "E+");
						}
						worksheet.Cell(iRow,iCol).Value = element;
					}
				}
			}
			
			try {
				// Save the workbook
				workbook.Author = "Data Exchange plugin for SMath Studio";
				// The path is built from the folder (possibly null), the name, the extension and
				// the worksheet's own file name.
				workbook.SaveAs( SharedFunctions.BuildPath(filePath, fileName, ".xlsx",context.FileName) );
				
				// The value 1 is returned to the worksheet as the success result.
				return Converter.ToTerms("1");
			}
			catch {
				throw new Exception(string.Format(Translator.GetString("error_write_directory"), "OXML"));
			}
		}
		
		
	}
}
