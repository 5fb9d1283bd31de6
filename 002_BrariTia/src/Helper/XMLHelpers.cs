/*
 * Static helpers that move DataTable, DataSet, lists and single objects to and from XML, either as
 * files or as strings. The Serialize and Deserialize methods go through XmlSerializer on a file
 * stream and rewrap a failure inside the try as a new Exception with the same message.
 * CDataToXmlFile, CXmlFileToDataSet and the string converters use the DataTable and DataSet
 * WriteXml and ReadXml routines instead, and the two that parse text set XmlResolver to null.
 * Empty input is handled differently from method to method: false, null or an empty string comes
 * back, and the methods that take Tables[0] throw when there is no DataSet or no table.
 */
using System;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Collections.Generic;

namespace BrariTia.Helper
{
    public class XMLHelpers
    {
        /// <summary>
        ///                     : DataTable序列化
        ///                     : 通过序列化将DataTable保存为XML文件
        /// </summary>
        /// <param name="DataTable">需要保存的DataTable</param>
        /// <param name="Filename">将要保存到XML文件的路径</param>
        public static void SerializeDataTableXmlFile(DataTable mydt, string Filename)
        {
            // The serializer is built before the file is opened, so a type it cannot handle throws
            // before any file is created.
            XmlSerializer mySerializer = new XmlSerializer(typeof(DataTable));
            // The writer is created before the try, so a bad path or a locked file throws
            // directly, without the rewrap. Close runs in the try and again in finally; repeating
            // Close on a StreamWriter does nothing, so the file is closed whether or not Serialize
            // throws.
            StreamWriter myWriter = new StreamWriter(Filename);
            try
            {
                mySerializer.Serialize(myWriter, mydt);
                myWriter.Close();
            }
            catch (Exception ex)
            {
                // The original stays as InnerException, but the outer type becomes plain
                // Exception, so a caller that wants the serializer's own exception type must look
                // at InnerException.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (myWriter != null)
                    myWriter.Close();
            }
        }

        /// <summary>
        ///                     : List序列化
        ///                     : 通过序列化将List保存为XML文件
        /// </summary>
        /// <param name="DataTable">需要保存的List</param>
        /// <param name="Filename">将要保存到XML文件的路径</param>
        public static void SerializeObjectXmlFile<T>(List<T> mydt, string Filename)
        {
            // XmlSerializer needs T to be a public type it can map, with a parameterless
            // constructor; otherwise this constructor throws before the file is touched.
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<T>));
            StreamWriter myWriter = new StreamWriter(Filename);
            try
            {
                mySerializer.Serialize(myWriter, mydt);
                myWriter.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (myWriter != null)
                    myWriter.Close();
            }
        }

        /// <summary>
        ///                     : Model类序列化
        ///                     : 通过序列化将Model类保存为XML文件
        /// </summary>
        /// <param name="DataTable">需要保存的Model</param>
        /// <param name="Filename">将要保存到XML文件的路径</param>
        public static void SerializeModelXmlFile<T>(T obj, string Filename)
        {
            // The serializer is built for the compile-time T, so passing a derived instance it
            // does not know about makes Serialize throw, and that failure comes out rewrapped.
            XmlSerializer mySerializer = new XmlSerializer(typeof(T));
            StreamWriter myWriter = new StreamWriter(Filename);
            try
            {
                mySerializer.Serialize(myWriter, obj);
                myWriter.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (myWriter != null)
                    myWriter.Close();
            }
        }

        /// <summary>
        ///                     : DataTable反序列化
        ///                     : 通过反序列化将XML文件加载到DataTable
        /// </summary>
        /// <param name="Filename">包含XML对象的文件路径</param>
        /// <returns>从文件中还原出的DataTable</returns>
        public static DataTable DeserializeXmlFileDataTable(string Filename)
        {
            DataTable dt;
            XmlSerializer mySerializer = new XmlSerializer(typeof(DataTable));
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing. FileMode.Open throws when the file is missing, and because this happens
            // before the try, that exception is not rewrapped.
            FileStream myFileStream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                dt = (DataTable)mySerializer.Deserialize(myFileStream);
                myFileStream.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (myFileStream != null)
                {
                    myFileStream.Close();
                    myFileStream.Dispose();
                }
            }
            // dt is always assigned when control gets here, because a failing Deserialize leaves
            // through the throw.
            return dt;
        }

        /// <summary>
        ///                     : List反序列化
        ///                     : 通过反序列化将XML文件加载到List
        /// </summary>
        /// <param name="Filename">包含XML对象的文件路径</param>
        /// <returns>从文件中还原出的List</returns>
        public static List<T> DeserializeXmlFileToObject<T>(string Filename) where T : class, new()
        {
            List<T> list;
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<T>));
            // Same opening rules as the DataTable reader: a missing file throws outside the try,
            // and other writers may still have the file open.
            FileStream myFileStream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                list = (List<T>)mySerializer.Deserialize(myFileStream);
                myFileStream.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (myFileStream != null)
                {
                    myFileStream.Close();
                    myFileStream.Dispose();
                }
            }
            return list;
        }

        /// <summary>
        ///  范型	: T
        ///                     : 将XML文件转化为 【泛型】 
        /// </summary>
        /// <param name="Filename">包含XML对象的文件路径</param>
        /// <returns>从文件中还原出的T</returns>
        public static T DeserializeXmlFileToModel<T>(string Filename) where T : class, new()
        {
            T t;
            XmlSerializer mySerializer = new XmlSerializer(typeof(T));
            // The constraint limits T to classes with a parameterless constructor; a root element
            // that does not match T makes Deserialize throw, and that failure is rewrapped.
            FileStream myFileStream = new FileStream(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                t = (T)mySerializer.Deserialize(myFileStream);
                myFileStream.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                if (myFileStream != null)
                {
                    myFileStream.Close();
                    myFileStream.Dispose();
                }
            }
            return t;
        }

        /// <summary>
        ///                  : 保存数据到xm文件_DataTable
        /// </summary>
        /// <param name="DataTable">需要保存的DataTable</param>
        /// <param name="Filename">将要保存到XML文件的路径</param>
        public static bool CDataToXmlFile(System.Data.DataTable dt, string xmlFilePath) //DataTable保存为XML
        {
            // Returns false without touching the disk when the table is null or the path is null
            // or empty; otherwise it returns true or throws.
            if (dt != null && !string.IsNullOrEmpty(xmlFilePath))
            {
                String path = xmlFilePath;  //文件路径  
                MemoryStream ms = null;
                XmlTextWriter xmlt = null;
                try
                {
                    ms = new MemoryStream();
                    //装载到XmlTextWriter中  
                    xmlt = new XmlTextWriter(ms, new UnicodeEncoding(false, false));
                    // The table is written to memory as UTF-16 with no byte order mark, read back,
                    // decoded with that same encoding and then rewritten as text.
                    dt.WriteXml(xmlt);
                    // Writing left the stream position at the end, so it is rewound and the whole
                    // buffer is read back in one call; the int cast holds for anything a
                    // MemoryStream can hold.
                    int count = (int)ms.Length;
                    byte[] temp = new byte[count];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(temp, 0, count);
                    //序列化 
                    UnicodeEncoding ucode = new UnicodeEncoding();
                    //写本文文件                  
                    StreamWriter sw = new StreamWriter(path);
                    // The declaration names utf-8, and StreamWriter(path) writes UTF-8 without a
                    // byte order mark, so the file's bytes match what it declares.
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                    // Trim drops whitespace around the decoded XML before it is written after the
                    // declaration.
                    sw.WriteLine(ucode.GetString(temp).Trim());
                    sw.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (xmlt != null)
                    {
                        xmlt.Close();
                        ms.Close();
                        ms.Dispose();
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///                     : 取DataTable数据_xml文件
        /// </summary>
        /// <param name="xmlFilePath">文件路径</param>
        /// <returns>返回一个DataTable对象</returns>
        public static System.Data.DataTable CXmlFileToDataTable(string xmlFilePath) //读XML
        {
            //返回第一个表  
            return CXmlFileToDataSet(xmlFilePath).Tables[0];
        }

        /// <summary>
        ///                     : 取DataSet数据_xml文件
        /// </summary>
        /// <param name="xmlFilePath">文件路径</param>
        /// <returns>返回一个DataTable对象</returns>
        public static System.Data.DataSet CXmlFileToDataSet(string xmlFilePath) //读XML
        {
            // A null or empty path returns null without reading anything.
            if (!string.IsNullOrEmpty(xmlFilePath))
            {
                String path = xmlFilePath;  //文件路径  
                StringReader stream = null;
                XmlTextReader reader = null;

                try
                {
                    //从文件取XML并保存到StringReader 
                    XmlDocument doc = new XmlDocument();
                    // With XmlResolver set to null, Load does not fetch external DTDs or entities;
                    // the second parser below gets the same setting.
                    doc.XmlResolver = null;
                    doc.Load(path);
                    //从stringReader中读取数据到DataSet中  
                    DataSet ds = new DataSet();
                    // The loaded document is turned back into text through InnerXml and parsed
                    // again, so ReadXml sees the text as XmlDocument produces it, not the raw file
                    // bytes.
                    stream = new StringReader(doc.InnerXml.Trim());
                    reader = new XmlTextReader(stream);
                    reader.XmlResolver = null;
                    // With no inline schema, ReadXml infers tables and columns from the element
                    // structure.
                    ds.ReadXml(reader);
                    return ds;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///                     : 将DataTable转换成Xml字符串
        /// </summary>
        /// <param name="xmlDS"></param>
        /// <returns></returns>
        public static string ConvertDataTableToXML(DataTable xmlDS)
        {
            XmlTextWriter writer = null;
            try
            {
                // Closing the writer in finally also closes this MemoryStream.
                MemoryStream stream = new MemoryStream();
                // The bytes are written as UTF-8 with no byte order mark and decoded as UTF-8 below.
                writer = new XmlTextWriter(stream, new UTF8Encoding(false));
                // A table whose TableName is not set makes WriteXml throw, and that failure ends
                // up as the empty-string result below.
                xmlDS.WriteXml(writer);

                int count = (int)stream.Length;
                byte[] arr = new byte[count];
                stream.Seek(0, SeekOrigin.Begin);
                stream.Read(arr, 0, count);
                UTF8Encoding utf = new UTF8Encoding();
                return utf.GetString(arr).Trim();
            }
            catch
            {
                // Any failure, including a null table, returns String.Empty instead of throwing.
                return String.Empty;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        ///  :  xml转DataSet
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <returns></returns>
        public static DataSet XmlToDataSet(string xmlStr)
        {
            // A null or empty string returns null without parsing.
            if (!string.IsNullOrEmpty(xmlStr))
            {
                StringReader stream = null;
                XmlTextReader reader = null;
                try
                {
                    DataSet xmlDS = new DataSet();
                    stream = new StringReader(xmlStr);
                    //从stream装载到XmlTextReader  
                    reader = new XmlTextReader(stream);
                    // With no resolver, external DTDs or entities named in the string are not
                    // fetched.
                    reader.XmlResolver = null;
                    xmlDS.ReadXml(reader);
                    return xmlDS;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        stream.Close();
                        stream.Dispose();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// xml转DataTable
        /// </summary>
        /// <param name="xmlStr"></param>
        /// <returns></returns>
        public static DataTable XMLToDataTable(string xmlStr)
        {
            // Only the first table is returned. A null or empty string makes XmlToDataSet return
            // null, so this line throws NullReferenceException, and XML that yields no tables
            // throws IndexOutOfRangeException.
            return XmlToDataSet(xmlStr).Tables[0];
        }
    }
}
