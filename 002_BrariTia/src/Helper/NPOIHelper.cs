/*
 * Reads one sheet of an .xls or .xlsx file into a DataTable with NPOI. ReadExcelAsTableNPOI opens
 * the workbook and passes the sheet to one of two readers. ExcelToDataTableFirstRowAsHeader
 * returns only the header texts, as rows of a single column. ExcelToDataTable takes row 0 as
 * column names and copies the data rows beneath it. Errors come back as a null table plus a
 * Chinese message in errormsg, and GetColumnsIndex and GetCellValue map header names to cell
 * indexes and cells to strings.
 */
using BrariTia.Base;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Data;
using System.IO;
namespace BrariTia.Helper
{
    public class NPOIHelper
    {

        /// <summary>
        /// 正常规范的Excel单个Sheet数据读出后转成DataTable
        /// </summary>
        /// <param name="sheet">Sheet</param>
        /// <returns>DataTable</returns>
        public static DataTable ExcelToDataTableFirstRowAsHeader(ISheet sheet)
        {
            // Despite the name, the result holds the header row's labels, one per row, in a single
            // column named "colName". For example, header cells Name, Age and 12 give three rows,
            // the last one from ConType.ToStr(12).
            DataTable dataTable = new DataTable();//创建一个空表

            dataTable.Columns.Add("colName");
            IRow headerRow = sheet.GetRow(0);//获取Sheet第一行


            if (headerRow != null)
            {
                //遍历单元格，添加列名
                for (int j = headerRow.FirstCellNum; j < headerRow.LastCellNum; j++)
                {
                    DataRow newRow;
                    ICell cell = headerRow.GetCell(j);//获取单元格
                    string colname="";
                    // NPOI's LastCellNum is one past the index of the last cell, so the loop
                    // reaches every cell. Only text and numeric cells give a row; blank, boolean,
                    // formula and error header cells are left out.
                    if(cell.CellType== CellType.String)
                    {
                        colname = cell.StringCellValue;
                        newRow = dataTable.NewRow();
                        newRow[0] = colname;//添加第一列的所有单元格到一行
                        dataTable.Rows.Add(newRow);//把行添加到表
                    }else if (cell.CellType == CellType.Numeric)
                    {
                        // A date-formatted cell is written as its DateTime through ConType.ToStr,
                        // and any other numeric cell as its number.
                        if (DateUtil.IsCellDateFormatted(cell))//如果是日期类型
                        {
                            colname = ConType.ToStr(cell.DateCellValue);
                        }
                        else//其他数字类型
                        {
                            colname = ConType.ToStr(cell.NumericCellValue);
                        }
                        newRow = dataTable.NewRow();
                        newRow[0] = colname;//添加第一列的所有单元格到一行
                        dataTable.Rows.Add(newRow);//把行添加到表
                    }

                }
            }

            return dataTable;
        }

        public static DataTable ExcelToDataTable(ISheet sheet, out string errormsg)
        {
            // Every failure path returns null with errormsg set, so callers check for null or a
            // non-empty errormsg. A sheet with no row 0 gives an empty table with no columns.
            errormsg = string.Empty;
            try
            {
                DataTable dataTable = new DataTable();//创建一个空表
                IRow headerRow = sheet.GetRow(0);//获取Sheet第一行
                if (headerRow != null)
                {
                    // num ends up equal to the column count and is used below to spot rows in
                    // which every cell is empty.
                    int num = 0;//记录excel中有几个列名
                    //遍历单元格，添加列名
                    for (int j = headerRow.FirstCellNum; j < headerRow.LastCellNum; j++)
                    {
                        // A gap in the header range stops the import, and the message gives the
                        // 1-based column: j = 2 reports column 3.
                        if (headerRow.GetCell(j) == null)
                        {
                            errormsg = "Excel 第【" + (j + 1).ToString() + "】的标题列为空，请删除空列或者为该列添加标题。";
                            return null;
                        }
                        ICell cell = headerRow.GetCell(j);//获取单元格
                        // Column names must be unique, which is checked with Columns.Contains. An
                        // empty text header adds no column and is not an error, and boolean, blank
                        // and formula headers are skipped silently.
                        if (cell.CellType == CellType.String)
                        {
                            if (dataTable.Columns.Contains(cell.StringCellValue))
                            {
                                String ss = cell.StringCellValue;
                                errormsg = "Excel列名【" + ss + "】出现重复，请重新调整Excel的内容";
                                return null;
                            }
                            else
                            {
                                if (cell.StringCellValue != string.Empty)
                                {
                                    dataTable.Columns.Add(new DataColumn(cell.StringCellValue));
                                    num++;
                                }
                            }


                        }
                        else if (cell.CellType == CellType.Numeric)
                        {
                            // A date-formatted header is named by its raw serial number rather
                            // than a date, which is the same text GetColumnsIndex builds when
                            // matching.
                            if (DateUtil.IsCellDateFormatted(cell))//如果是日期类型
                            {
                                if (dataTable.Columns.Contains(ConType.ToStr(cell.NumericCellValue)))
                                {
                                    String ss = ConType.ToStr(cell.NumericCellValue);
                                    errormsg = "Excel列名【" + ss + "】出现重复，请重新调整Excel的内容";
                                    return null;
                                }
                                else
                                {
                                    if (ConType.ToStr(cell.NumericCellValue) != string.Empty)
                                    {
                                        dataTable.Columns.Add(new DataColumn(ConType.ToStr(cell.NumericCellValue)));
                                        num++;
                                    }
                                }
                            }
                            else//其他数字类型
                            {
                                if (dataTable.Columns.Contains(ConType.ToStr(cell.NumericCellValue)))
                                {
                                    String ss = ConType.ToStr(cell.NumericCellValue);
                                    errormsg = "Excel列名【" + ss + "】出现重复，请重新调整Excel的内容";
                                    return null;
                                }
                                else
                                {
                                    if (ConType.ToStr(cell.NumericCellValue) != string.Empty)
                                    {
                                        dataTable.Columns.Add(new DataColumn(ConType.ToStr(cell.NumericCellValue)));
                                        num++;
                                    }
                                }
                            }

                        }
                    }
                    //确定表头，就开始进行往表里写内容了。
                    for (int i = (sheet.FirstRowNum + 1); i <= sheet.LastRowNum; i++)//把Sheet的追行遍历一遍
                    {
                        // Data starts on the row after FirstRowNum. Rows that NPOI has no record
                        // of come back null and are skipped.
                        IRow row = sheet.GetRow(i);//取某行
                        if (row != null)
                        {
                            //创建一个数据行
                            DataRow dataRow = dataTable.NewRow();
                            // n counts this row's empty values, and the row is dropped when every
                            // column is empty (n equals num). With three columns, a row of "",
                            // "x", "" is kept and a row of "", "", "" is not.
                            int n = 0;
                            for (int j = 0; j < dataTable.Columns.Count; j++)
                            {
                                if (j <= dataTable.Columns.Count - 1)
                                {
                                    //获取列的索引值
                                    int index = GetColumnsIndex(dataTable.Columns[j].ColumnName, headerRow);

                                    // Each column is looked up by name in the header again.
                                    // CREATE_NULL_AS_BLANK turns a missing cell into a blank one,
                                    // which reads as an empty string.
                                    ICell cell = row.GetCell(index, MissingCellPolicy.CREATE_NULL_AS_BLANK);//通过索引值去获取某一列的每一个值
                                    if (cell != null)
                                    {
                                        string colValue = GetCellValue(cell);
                                        dataRow[j] = colValue;
                                        if (string.IsNullOrEmpty(colValue))
                                        {
                                            n++;
                                        }
                                    }
                                    else
                                    {
                                        n++;
                                    }
                                }

                            }
                            if (n != num)
                            {
                                dataTable.Rows.Add(dataRow);
                            }
                        }
                    }
                }
                return dataTable;
            }
            catch (System.Exception)
            {
                // Any exception thrown while reading ends the import with a generic message and a
                // null table.
                errormsg = "数据导入异常";
                return null;
            }
        }

        /// <summary>
        /// 读取Excel
        /// </summary>
        /// <param name="fileName">Excel文件路径</param>
        /// <param name="sheetNo">Sheet的索引</param>
        /// <param name="firstRowAsHeader">是否将第一行作为标题</param>
        /// <returns>DataTable数据</returns>
        public static DataTable ReadExcelAsTableNPOI(string fileName, int sheetNo, bool firstRowAsHeader,out string errormsg)
        {
            // Only the extension picks the format: "xls" in any case, such as Report.XLS, uses
            // HSSF and everything else uses XSSF. The XSSF constructor throws on a file that is
            // not OOXML, and that lands in the catch below.
            string fileType = Path.GetExtension(fileName).Trim('.').ToLower(); //获取文件扩展名（不含小数点），并统一为小写;
            errormsg = string.Empty;
            // The stream is opened before the try, so a missing or locked file throws to the
            // caller instead of filling errormsg. FileShare.ReadWrite lets the file be read while
            // another process has it open for writing.
            FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {      
                ISheet sheet;
                if (fileType == "xls")//2003 版本
                {
                    HSSFWorkbook xssfworkbook = new HSSFWorkbook(stream);
                    // sheetNo is zero-based, and an index past the last sheet throws and is
                    // reported as a format error.
                    sheet = xssfworkbook.GetSheetAt(sheetNo);
                }
                else//2007版本
                {
                    XSSFWorkbook xssfworkbook = new XSSFWorkbook(stream);
                    sheet = xssfworkbook.GetSheetAt(sheetNo);
                }

                // The errormsg from ExcelToDataTable replaces the empty value set above.
                return firstRowAsHeader ? ExcelToDataTableFirstRowAsHeader(sheet) : ExcelToDataTable(sheet,out errormsg);
            }
            catch (System.Exception)
            {
                errormsg = "Excel内容存在格式错误，请将导入文件另存为标准格式的Excel文件后再进行导入。";
                return null;
            }
            finally
            {
                // The stream is closed on every path, including the early return from the try.
                stream.Close();
                stream.Dispose();
            }
        }
        /// <summary>
        /// 获取需要的列的索引
        /// </summary>
        /// <param name="colName">列名</param>
        /// <param name="headerRow">标题行</param>
        /// <returns>列的索引</returns>
        private static int GetColumnsIndex(string colName, IRow headerRow)
        {
            // Returns the first header index whose text, or number through ConType.ToStr, equals
            // colName, and 0 if none does. The column names came from these same header cells with
            // the same conversions, so each name from ExcelToDataTable is found.
            for (int j = headerRow.FirstCellNum; j < headerRow.LastCellNum; j++)
            {
                ICell cell = headerRow.GetCell(j);//获取单元格
                if (cell.CellType == CellType.String)
                {
                    if (colName == cell.StringCellValue)
                    {
                        return j;
                    }
                }
                else if (cell.CellType == CellType.Numeric)
                {
                    if (DateUtil.IsCellDateFormatted(cell))//如果是日期类型
                    {
                        if (ConType.ToStr(cell.NumericCellValue) == colName)
                        {
                            return j;
                        }
                    }
                    else//其他数字类型
                    {
                        if (ConType.ToStr(cell.NumericCellValue) == colName)
                        {
                            return j;
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// 获取单元格的值
        /// </summary>
        /// <param name="cell">目标单元格</param>
        /// <returns>单元格中的值</returns>
        private static string GetCellValue(ICell cell)
        {
            // Booleans give "True" or "False", error cells give their numeric code, dates give
            // DateTime.ToString() in the current culture, and numbers give double.ToString().
            if (cell == null)
                return string.Empty;
            // A formula cell is read by the type of its cached result.
            switch (cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType)
            {
                case CellType.Blank:
                    return string.Empty;
                case CellType.Boolean:
                    return cell.BooleanCellValue.ToString();
                case CellType.Error:
                    return cell.ErrorCellValue.ToString();
                case CellType.Formula:
                    // Not reached: a cached result is never itself a formula.
                    return "";
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell))
                    {
                        return cell.DateCellValue.ToString();
                    }
                    else
                    {
                        return cell.NumericCellValue.ToString();
                    }
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Unknown:
                default:
                    return cell.ToString();
            }
        }
    }
}
