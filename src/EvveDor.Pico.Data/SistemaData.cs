/*
 * Runs stored procedures or raw SQL text through ADO.NET on the connection of a new
 * Pico_DevEntities context and loads the result into a DataTable. The params overloads copy their
 * arguments into a list and pass it to the list overloads, which build SqlParameters, open the
 * connection and fill the table. Both list overloads apply the same rule: a first row whose first
 * column reads ERROR marks the call as failed, and the second column carries the message. Failures
 * inside their try blocks come back through IsException and InnerException rather than as
 * exceptions.
 */
using EvveDor.Framework;
using EvveDor.Pico.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EvveDor.Pico.Data
{
    public static class SistemaData
    {
        /// <summary>
        /// parametros must not be null here: Select on null throws, and the outer catch returns
        /// only that exception's message.
        /// </summary>
        public static Response<DataTable> EjecutarSP(string nombreProcedimiento, List<GlobalItem> parametros)
        {
            Response<DataTable> response = new Response<DataTable>();
            DataTable result = new DataTable();

            using (var ctx = new Pico_DevEntities())
            {
                try
                {
                    // A null Value is replaced with DBNull.Value because ADO.NET treats a
                    // parameter whose Value is null as not supplied, so the procedure would use
                    // its default or fail instead of getting NULL. Names get an @ prefix, so
                    // GlobalItem names are given without one.
                    SqlParameter[] sqlParameters = parametros.Select(x => new SqlParameter()
                    {
                        ParameterName = "@" + x.Name,
                        Value = x.Value == null ? (object)System.DBNull.Value : x.Value
                    }).ToArray();

                    using (var con = ctx.Database.Connection)
                    {
                        // The as cast yields null when the context uses a provider other than SQL
                        // Server; Open then throws, and the inner catch reports it.
                        using (SqlConnection sqlCon = con as SqlConnection)
                        {
                            SqlCommand sqlquery = new SqlCommand();
                            sqlquery.Connection = sqlCon;
                            sqlquery.CommandText = nombreProcedimiento;
                            sqlquery.CommandType = CommandType.StoredProcedure;
                            sqlquery.Parameters.AddRange(sqlParameters);
                            try
                            {
                                // A CommandTimeout of 0 lets the command run with no time limit,
                                // which suits long-running procedures.
                                sqlquery.CommandTimeout = 0;
                                sqlCon.Open();
                                sqlquery.CommandTimeout = 0;
                                SqlDataAdapter da = new SqlDataAdapter { SelectCommand = sqlquery };
                                da.Fill(result);
                                if (result != null)
                                {
                                    bool error = false;
                                    // Example: a first row ("ERROR", "No existe") sets Message to
                                    // "No existe" and IsSuccess to false, while Data still holds
                                    // the table. An empty result gives IsSuccess true with no
                                    // rows. An ERROR row with no second column throws here and is
                                    // reported as an exception.
                                    if(result.Rows.Count > 0 && result.Rows[0][0].ToString() == "ERROR")
                                    {
                                        error = true;
                                        response.Message = result.Rows[0][1].ToString();
                                    }
                                    response.Data = result;
                                    response.IsSuccess = !error;
                                }
                            }
                            catch (Exception ex)
                            {
                                // On this path Data and IsSuccess are not set; the same response
                                // object is still returned after the using blocks.
                                response.IsException = true;
                                response.InnerException = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                            }
                        }
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    Response<DataTable> error = new Response<DataTable>()
                    {
                        IsException = true,
                        InnerException = ex.Message
                    };
                    return error;
                }
            }
        }
        
        /// <summary>
        /// With no arguments the procedure runs with an empty parameter list. An explicit null
        /// array throws in the foreach, before any try block, so that exception reaches the caller.
        /// </summary>
        public static Response<DataTable> EjecutarSP(string nombreProcedimiento, params GlobalItem[] listParam)
        {
            List<GlobalItem> list = new List<GlobalItem>();

            foreach (var item in listParam)
            {
                list.Add(item);
            }

            return EjecutarSP(nombreProcedimiento, list);
        }

        public static Response<DataTable> EjecutarSQL(string sentenciaSQL, List<GlobalItem> parametros)
        {
            Response<DataTable> response = new Response<DataTable>();
            DataTable result = new DataTable();

            using (var ctx = new Pico_DevEntities())
            {
                try
                {
                    using (var con = ctx.Database.Connection)
                    {
                        using (SqlConnection sqlCon = con as SqlConnection)
                        {
                            SqlCommand sqlquery = new SqlCommand();
                            sqlquery.Connection = sqlCon;
                            sqlquery.CommandText = sentenciaSQL;
                            sqlquery.CommandType = CommandType.Text;
                            if (parametros != null)
                            {
                                SqlParameter[] sqlParameters = parametros.Select(x => new SqlParameter()
                                {
                                    ParameterName = "@" + x.Name,
                                    Value = x.Value == null ? (object)System.DBNull.Value : x.Value
                                }).ToArray();

                                sqlquery.Parameters.AddRange(sqlParameters);
                            }
                            try
                            {
                                sqlquery.CommandTimeout = 0;
                                sqlCon.Open();
                                sqlquery.CommandTimeout = 0;
                                SqlDataAdapter da = new SqlDataAdapter { SelectCommand = sqlquery };
                                da.Fill(result);
                                if (result != null)
                                {
                                    bool error = false;
                                    if (result.Rows.Count > 0 && result.Rows[0][0].ToString() == "ERROR")
                                    {
                                        error = true;
                                        response.Message = result.Rows[0][1].ToString();
                                    }
                                    response.Data = result;
                                    response.IsSuccess = !error;
                                }
                            }
                            catch (Exception ex)
                            {
                                response.IsException = true;
                                // The outer and inner messages are joined with " | "; with no
                                // inner exception the text still ends in " | ".
                                response.InnerException = ex.Message + " | " + (ex.InnerException != null ? ex.InnerException.Message : "");
                            }
                        }
                    }

                    return response;
                }
                catch (Exception ex)
                {
                    Response<DataTable> error = new Response<DataTable>()
                    {
                        IsException = true,
                        InnerException = ex.Message
                    };
                    return error;
                }
            }
        }

        /// <summary>
        /// Copies the arguments into a list and runs the text overload; an explicit null array
        /// throws in the foreach and reaches the caller.
        /// </summary>
        public static Response<DataTable> EjecutarSQL(string sentenciaSQL, params GlobalItem[] listParam)
        {
            List<GlobalItem> list = new List<GlobalItem>();

            foreach (var item in listParam)
            {
                list.Add(item);
            }

            return EjecutarSQL(sentenciaSQL, list);
        }
    }
}
