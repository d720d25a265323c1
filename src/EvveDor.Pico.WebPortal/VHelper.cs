/*
 * Connects portal code to the data layer and outside services. Queries (SqlKata, raw SQL, stored
 * procedures) go through SistemaBiz, and record operations by Guid go through CatalogosBiz, with
 * results wrapped in Response objects. Several methods catch exceptions and return them as
 * IsException plus Message instead of throwing. LoadTempData imports an uploaded XLSX or delimited
 * text file into DatosTemporales rows, placing column values in properties D01, D02 and so on.
 * NewEventLog and SendNotification record events and reach users through Helper's email, SMS and
 * push senders, and InstanceName, GetParamValue and Today supply the database label, settings and
 * the offset clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Data;
using EvveDor.Pico.Biz;
using EvveDor.Framework;
using Newtonsoft.Json;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Web;
using DocumentFormat.OpenXml;
using EvveDor.Pico.Entities;
using System.Net.Mail;
using SqlKata.Compilers;
using SqlKata;
using SqlKata.Execution;
using Query = SqlKata.Query;

namespace EvveDor.Pico.WebPortal
{
    public static class VHelper
    {
        public static Response<DataTable> GetQueryData(Query query)
        {
            var compiler = new SqlServerCompiler();
            // The query is compiled for SQL Server, and the string form of the compiled result is
            // what EjecutarSQL receives.
            var sql = compiler.Compile(query);
            return new SistemaBiz().EjecutarSQL(sql.ToString());
        }

        /// <summary>
        /// Json.NET writes the DataTable as an array of row objects. On failure, Message and
        /// IsException are copied and IsSuccess stays false, and any thrown exception becomes an
        /// IsException response.
        /// </summary>
        public static Response<string> GetQueryJson(Query query)
        {
            try
            {
                var ret = GetQueryData(query);
                if (ret.IsSuccess)
                {
                    return new Response<string> { IsSuccess = true, Data = JsonConvert.SerializeObject(ret.Data) };
                }
                else
                {
                    return new Response<string> { Message = ret.Message, IsException = ret.IsException };
                }
            }
            catch (Exception ex2)
            {
                return new Response<string> { IsException = true, Message = ex2.Message };
            }
        }

        public static Response<DataTable> GetSQLData(string sentenciaSQL, params GlobalItem[] listParam)
        {
            return new SistemaBiz().EjecutarSQL(sentenciaSQL, listParam);
        }

        public static Response<DataTable> ExecProc(string procName, params GlobalItem[] listParam)
        {
            return new SistemaBiz().EjecutarSP(procName, listParam);
        }

        /// <summary>
        /// recId must be a Guid string; a parse failure comes back as an IsException response
        /// rather than an exception.
        /// </summary>
        public static Response UpdateData(string recId, string userId, params GlobalItem[] props)
        {
            try
            {
                var id = System.Guid.Parse(recId);
                return (new CatalogosBiz()).Actualizar(id, props);
            }
            catch (Exception exception)
            {
                return new Response { IsException = true, Message = exception.Message };
            }
        }

        public static Response InsertData(string objName, string userId, params GlobalItem[] props)
        {
            try
            {
                // Here it is userId that must parse as a Guid, and it is passed to Insertar with
                // the object name.
                var userid = System.Guid.Parse(userId);
                return (new CatalogosBiz()).Insertar(objName, userid, props);
            }
            catch (Exception exception)
            {
                return new Response { IsException = true, Message = exception.Message };
            }
        }

        public static Response RemoveData(string recId, string userId)
        {
            try
            {
                var id = Guid.Parse(recId);
                return new CatalogosBiz().Eliminar(id);
            }
            catch (Exception exception)
            {
                return new Response { IsException = true, Message = exception.Message };
            }
        }

        public static Response<DataTable> GetRecData(string recId, params string[] props)
        {
            try
            {
                var id = Guid.Parse(recId);
                // props are forwarded to Obtener as the properties to read from the record.
                return new CatalogosBiz().Obtener(id, props);
            }
            catch (Exception exception)
            {
                return new Response<DataTable> { IsException = true, Message = exception.Message };
            }
        }

        /// <summary>
        /// On success Data holds the response body and IsSuccess is true. On WebException,
        /// IsException is true, Message holds the exception text, and Data holds the error body's
        /// "mensaje" member when the body is JSON, or otherwise the raw text. Exceptions from
        /// creating the request or writing the body are not caught here.
        /// </summary>
        public static Response<string> RequestRESTAPI(string url, string method, string contentType, string acceptHeader, string data, params GlobalItem[] headers)
        {
            var respuesta = new Response<string>();
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.ContentType = contentType;
            request.Accept = acceptHeader;
            if (headers != null)
            {
                foreach (var headerItem in headers)
                {
                    request.Headers.Add(headerItem.Name, headerItem.Value);
                }
            }
            // The body is written, and its stream closed, only when data is non-empty, and always
            // before GetResponse sends the request.
            if (!string.IsNullOrEmpty(data))
            {
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(data);
                }
            }
            try
            {
                var httpResponse = request.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    respuesta.Data = streamReader.ReadToEnd();
                    respuesta.IsSuccess = true;
                }
            }
            catch (WebException exception)
            {
                respuesta.IsException = true;
                if (exception.Response != null)
                {
                    using (var errorResponse = exception.Response)
                    using (var errorReader = new StreamReader(errorResponse.GetResponseStream()))
                    {
                        var responseText = errorReader.ReadToEnd();
                        try
                        {
                            dynamic error = JsonConvert.DeserializeObject(responseText);
                            respuesta.Data = error.mensaje;
                        }
                        catch (JsonException)
                        {
                            // The error response is not JSON (e.g. an HTML page): hand it on as it is
                            respuesta.Data = responseText;
                        }
                    }
                }
                // Set in every WebException case, including failures with no HTTP response at all,
                // where Data stays null.
                respuesta.Message = exception.Message;
            }
            return respuesta;
        }

        /// <summary>
        /// The Base64 content goes to a temp file, and each data row becomes one DatosTemporales
        /// row with NombreProceso = procName and EtapaProceso 0. For XLSX, firstRow is the 1-based
        /// header row (0 acts like 1) and data follows it. For text files, firstRow lines are
        /// skipped and there is no header. Code returns the row count.
        /// </summary>
        public static Response LoadTempData(string procName, string fileContent, bool deleteProcData = true, int firstRow = 0, FileType fileType = FileType.XLSX, char separator = ',')
        {
            if (deleteProcData)
            {
                // Earlier rows of the same process are cleared, with quotes in the name doubled to
                // keep it one SQL literal; the result of this delete is not checked.
                new SistemaBiz().EjecutarSQL("delete from DatosTemporales where NombreProceso = '" + (procName ?? "").Replace("'", "''") + "' ");
            }
            // A timestamp plus a Guid keeps names unique per call, and the extension is the enum
            // name, so XLSX gives ".XLSX".
            string tempFile = @"C:\TEMP\" + DateTime.Now.ToString("yyMMddHHmmss") + Guid.NewGuid().ToString("N") + "." + Enum.GetName(typeof(FileType), fileType);
            var bytes = Convert.FromBase64String(fileContent);
            int rowNum = 0;
            File.WriteAllBytes(tempFile, bytes);
            if (fileType.Equals(FileType.XLSX))
            {
                try
                {
                    var catalogosBiz = new CatalogosBiz();
                    using (SpreadsheetDocument document = SpreadsheetDocument.Open(tempFile, false))
                    {
                        WorkbookPart workbookPart = document.WorkbookPart;
                        // A workbook without a shared strings part throws here, and the outer
                        // catch returns that as IsException.
                        SharedStringTable sharedStringTable = document.WorkbookPart.SharedStringTablePart.SharedStringTable;
                        string value = "";
                        // Declared outside the sheet loop, so header entries from one sheet remain
                        // when later sheets are read.
                        List<GlobalItem> globalItems = new List<GlobalItem>();
                        // Iterate through every sheet in the workbook
                        foreach (WorksheetPart worksheetPart in workbookPart.WorksheetParts)
                        {
                            // Assume we only have one sheet/table. This will get the sheet data table.
                            SheetData dataTable = worksheetPart.Worksheet.Elements<SheetData>().First();
                            int rowCount = 0;
                            foreach (Row row in dataTable.Elements<Row>())
                            {
                                // rowCount counts Row elements. firstRow 3 makes index 2 the
                                // header; rows before it match neither branch and are ignored.
                                if (rowCount == Math.Max(firstRow - 1, 0))
                                {
                                    // First Row - column headers
                                    int col = 0;
                                    foreach (Cell cell in row.Elements<Cell>())
                                    {
                                        value = cell.CellValue != null ? cell.CellValue.Text : "";
                                        if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                                        {
                                            value = sharedStringTable.ElementAt(int.Parse(value)).InnerText;
                                        }
                                        // Gives "01"…"09", then "10" onwards, matching the
                                        // D01-style property names.
                                        var colNum = (col + 1).ToString();
                                        if (colNum.Length == 1)
                                        {
                                            colNum = "0" + colNum;
                                        }
                                        // The Value initializer replaces the header text, so each
                                        // entry keeps only the header cell reference and the
                                        // column position.
                                        globalItems.Add(new GlobalItem(cell.CellReference, value) { Value = colNum });
                                        col++;
                                    }
                                }
                                else if (rowCount > firstRow - 1)
                                {
                                    // Each Rows
                                    DatosTemporales datosTemporales = new DatosTemporales();
                                    datosTemporales.Id = Guid.NewGuid();
                                    datosTemporales.FechaProceso = DateTime.Now.Date;
                                    datosTemporales.FechaCreacion = DateTime.Now;
                                    datosTemporales.EtapaProceso = 0;
                                    // Secuencia is the Row element index, so with the header at
                                    // index 0 the first data row gets 1.
                                    datosTemporales.Secuencia = rowCount;
                                    datosTemporales.NombreProceso = procName;
                                    foreach (GlobalItem item in globalItems)
                                    {
                                        // The header reference loses its row digits and takes
                                        // rowCount+1: header "C1" with data rowCount 4 looks up
                                        // "C5".
                                        var cell = worksheetPart.Worksheet.Descendants<Cell>().Where(c => c.CellReference == item.Name.TrimEnd("0123456789".ToCharArray()) + (rowCount + 1)).FirstOrDefault();
                                        try
                                        {
                                            value = cell.CellValue != null ? cell.CellValue.Text : "";
                                            if (cell.DataType != null && cell.DataType == CellValues.SharedString)
                                            {
                                                value = sharedStringTable.ElementAt(int.Parse(value)).InnerText;
                                            }
                                            // Missing cells, or columns with no matching D
                                            // property, throw and are swallowed by the empty
                                            // catch, leaving that property unset.
                                            datosTemporales.GetType().GetProperty("D" + item.Value).SetValue(datosTemporales, value);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    try
                                    {
                                        // A failed insert stops the import and returns that
                                        // response, and rows already inserted stay. Exceptions
                                        // from Insertar are ignored, and the loop continues.
                                        var respInsert = catalogosBiz.Insertar(datosTemporales);
                                        if (!respInsert.IsSuccess)
                                        {
                                            return respInsert;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                rowCount++;
                            }
                            // Ends as the Row element count of the last sheet read, header and
                            // skipped rows included.
                            rowNum = rowCount;
                        }
                    }
                    return new Response { IsSuccess = true, Code = rowNum };
                }
                catch (Exception exception)
                {
                    return new Response { IsException = true, Message = exception.Message };
                }
                finally
                {
                    File.Delete(tempFile);
                }
            }
            else
            {
                try
                {
                    int rowCount = firstRow;
                    var catalogosBiz = new CatalogosBiz();
                    File.WriteAllBytes(tempFile, bytes);
                    string[] lineOfContents = File.ReadAllLines(tempFile);
                    List<string> lineas = new List<string>(lineOfContents);
                    // Counts every line after the skipped ones, empty lines included: 10 lines
                    // with firstRow 1 gives 9.
                    rowNum = lineas.Count - rowCount;
                    for (int i = rowCount; i < lineas.Count; i++)
                    {
                        // Skipped empty lines still count in rowNum and leave gaps in Secuencia.
                        if (!string.IsNullOrEmpty(lineas[i]))
                        {
                            DatosTemporales datosTemporales = new DatosTemporales();
                            datosTemporales.Id = Guid.NewGuid();
                            datosTemporales.FechaProceso = DateTime.Now.Date;
                            datosTemporales.FechaCreacion = DateTime.Now;
                            datosTemporales.EtapaProceso = 0;
                            // Secuencia is zero-based from the first line after the skipped ones.
                            datosTemporales.Secuencia = i - rowCount;
                            datosTemporales.NombreProceso = procName;
                            var gitems = Helper.SmartSplit(lineas[i], separator);
                            int col = 0;
                            foreach (var item in gitems)
                            {
                                var colNum = (col + 1).ToString();
                                if (colNum.Length == 1)
                                {
                                    colNum = "0" + colNum;
                                }
                                // Unlike the XLSX branch, a failing SetValue, such as one past the
                                // last D property, is not caught per value and ends the whole
                                // import through the outer catch.
                                datosTemporales.GetType().GetProperty("D" + colNum).SetValue(datosTemporales, item);
                                col++;
                            }
                            try
                            {
                                var respInsert = catalogosBiz.Insertar(datosTemporales);
                                if (!respInsert.IsSuccess)
                                {
                                    return respInsert;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    return new Response { IsSuccess = true, Code = rowNum };
                }
                catch (Exception exception)
                {
                    return new Response { IsException = true, Message = exception.Message };
                }
                finally
                {
                    File.Delete(tempFile);
                }
            }

        }

        /// <summary>
        /// Any failure, including a failed insert or email, is swallowed, and IsSuccess is returned
        /// regardless.
        /// </summary>
        public static Response NewEventLog(EventLogType eventType, string reference, string infoEvent, string subjectEvent, string tagEvent, string recipients)
        {
            try
            {
                var catalogosBiz = new CatalogosBiz();
                Evento evento = new Evento();
                evento.Id = Guid.NewGuid();
                evento.Tipo = eventType.ToString();
                evento.FechaHora = DateTime.Now;
                // Parameters map crosswise: infoEvent goes to InfoSesion and subjectEvent to
                // InfoEvento, which is what the email body shows.
                evento.Referencia = reference;
                evento.InfoSesion = infoEvent;
                evento.InfoEvento = subjectEvent;
                evento.Tag = tagEvent;
                catalogosBiz.Insertar(evento);
                if (!string.IsNullOrEmpty(recipients))
                {
                    // The HTML body includes the event detail, the tag when present and the
                    // InstanceName label; recipients may be semicolon-separated because SendEmail
                    // converts them.
                    Helper.SendEmail("notificaciones@notifications.example", "Evento PlaDiC " + evento.Tipo, "Se ha generado un evento de tipo " + evento.Tipo + " en su instancia PlaDic:<br><p>" + evento.InfoEvento + "</p><hr>" + (string.IsNullOrEmpty(evento.Tag) ? "" : "<p>Etiqueta: " + evento.Tag + "</p>") + "<p>Instancia: " + InstanceName().Value + "</p>", recipients, "", new List<EvveDor.Framework.FileInfo>(), false);
                }
            }
            catch (Exception)
            {
            }
            return new Response { IsSuccess = true };
        }

        public static Response InstanceName()
        {
            try
            {
                string sentenciaSQL = "SELECT UPPER( DB_NAME() )";
                var res = new SistemaBiz().EjecutarSQL(sentenciaSQL);
                if (res.IsSuccess)
                {
                    // Every "DB" in the upper-cased database name is removed, so "PICODB" becomes
                    // "PICO" and "DBVENTASDB" becomes "VENTAS".
                    return new Response { IsSuccess = true, Value = res.Data.Rows[0][0].ToString().Replace("DB", "") };
                }
                else
                {
                    // Failures return the fixed label as Value, so callers such as NewEventLog can
                    // still build text.
                    return new Response { IsSuccess = false, Value = "...NTE" };
                }
            }
            catch (Exception)
            {
                return new Response { IsSuccess = false, IsException = true, Value = "...NTE" };
            }
        }

        public static Response GetParamValue(string paramName)
        {
            // A missing key yields a null Value with IsSuccess still true.
            return new Response { IsSuccess = true, Value = System.Configuration.ConfigurationManager.AppSettings[paramName] };
        }
        public static DateTime Today()
        {
            double zonaHoraria = 0;
            try
            {
                string valTemp = System.Configuration.ConfigurationManager.AppSettings["p_st_s_Zona horaria"];
                if (!string.IsNullOrEmpty(valTemp))
                {
                    // The setting is an hour offset parsed with the current culture's number
                    // format; "-5" gives five hours earlier. Unparseable values are ignored and
                    // leave the offset at 0.
                    zonaHoraria = Convert.ToDouble(valTemp);
                }
            }
            catch (Exception)
            {

            }
            // The offset is applied to server local time.
            return DateTime.Now.AddHours(zonaHoraria);
        }

        public static Response SendNotification(string uId, string title, string message, string fieldToken, bool email = true, bool sms = false, bool push = false)
        {
            var catalogosBiz = new CatalogosBiz();
            // uId must be a Guid string; a parse failure is not caught here and reaches the
            // caller.
            var ret = catalogosBiz.Obtener<Usuario>(Guid.Parse(uId));
            if (ret.IsSuccess && ret.Data != null)
            {
                //SMS
                if (sms && !string.IsNullOrEmpty(ret.Data.TelMovil))
                {
                    Helper.SendSMS(ret.Data.TelMovil, message);
                }
                //EMAIL
                if (email)
                {
                    // An email failure throws out of SendEmail, is not caught here, and skips the
                    // push step.
                    Helper.SendEmail("notificaciones@notifications.example", title, message, ret.Data.Correo, null, null, false);
                }
                //PUSH
                if (push && !string.IsNullOrEmpty(ret.Data.Token))
                {
                    Helper.SendPush(title, message, null, ret.Data.Token);
                }
            }
            // Returns the same Response(0) whatever the channels did; SMS and push results are
            // discarded.
            return new Response(0);
        }



    }
}
