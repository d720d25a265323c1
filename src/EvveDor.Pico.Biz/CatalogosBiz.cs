/*
 * Runs create, read, update and delete work for catalog entities and for dynamic tables named by
 * an Objeto. The generic entity members pass straight through to CatalogosData. The string- and
 * Guid-based members build SQL text for the table whose name is the Objeto's Nombre (or the
 * Registro's Objeto) and run it through SistemaBiz.EjecutarSQL. For updates, inserts and deletes,
 * the Objeto's Disparador fields, when non-empty, are run with SistemaBiz.EjecutarCodigo before
 * and after the statement, and each receives the field values. Errors are caught and returned as
 * Response objects with IsException set, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using EvveDor.Framework;
using EvveDor.Pico.Data;
using EvveDor.Pico.Entities;

namespace EvveDor.Pico.Biz
{
    public class CatalogosBiz
    {
        /// <summary>
        /// The generic Obtener, Actualizar, Eliminar, Insertar and ObtenerLista overloads add no
        /// logic and return CatalogosData's Response unchanged.
        /// </summary>
        public Response<T> Obtener<T>(Guid Id) where T : class
        {
            return CatalogosData.Obtener<T>(Id);
        }

        public Response<T> Obtener<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : class
        {
            return CatalogosData.Obtener(predicate);
        }

        public Response Actualizar(object obj)
        {
            return CatalogosData.Actualizar(obj);
        }

        public Response Eliminar<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : class
        {
            return CatalogosData.Eliminar(predicate);
        }

        public Response Insertar(object obj)
        {
            return CatalogosData.Insertar(obj);
        }

        public Response<List<T>> ObtenerLista<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate = null) where T : class
        {
            return CatalogosData.ObtenerLista(predicate);
        }

        /// <summary>
        /// Copies the params array into a new list, so the Id item that the list overload appends
        /// before the after-update hook lands in this private copy.
        /// </summary>
        public Response Actualizar(string objeto, Guid registroId, params GlobalItem[] campos)
        {
            var list = new List<GlobalItem>();

            foreach (var item in campos)
            {
                list.Add(item);
            }

            return Actualizar(objeto, registroId, list);
        }

        /// <summary>
        /// Looks up the Objeto by exact Nombre. It runs DisparadorBU, then one UPDATE over every
        /// field except Id, then DisparadorAU only if the UPDATE succeeded. An exception from
        /// either hook replaces the result with its message plus a prefix that marks which hook
        /// failed.
        /// </summary>
        public Response Actualizar(string objeto, Guid registroId, List<GlobalItem> listaCampos)
        {
            try
            {
                var objetoDM = Obtener<Objeto>(x => x.Nombre.Equals(objeto)).Data;

                StringBuilder sqlup = new StringBuilder();


                int i = 0;
                string sql = "";
                var param = new List<GlobalItem>();
                if (!String.IsNullOrEmpty(objetoDM.DisparadorBU))
                {
                    try
                    {
                        // The before-update hook gets a copy with Id appended, which leaves
                        // listaCampos itself unchanged for building the SET clause.
                        var campos = new List<GlobalItem>(listaCampos);
                        campos.Add(new GlobalItem("Id", registroId.ToString()));
                        var sistemaBiz = new SistemaBiz();
                        sistemaBiz.EjecutarCodigo(objetoDM.DisparadorBU, objetoDM.Nombre, campos.ToArray());
                    }
                    catch (Exception ex)
                    {
                        return new Response
                        {
                            IsException = true,
                            Message = "BUE - " + ex.Message
                        };
                    }
                }

                //Actualizar los parametros
                foreach (var gi in listaCampos)
                {
                    // Id is matched case-sensitively and skipped, because the row is chosen by
                    // registroId in the WHERE clause.
                    if (!gi.Name.Equals("Id"))
                    {
                        // A Value of the literal text "null" becomes a parameter whose Value is
                        // never assigned.
                        if (gi.Value.Equals("null"))
                        {
                            param.Add(new GlobalItem { Name = gi.Name });
                        }
                        else
                        {
                            param.Add(new GlobalItem { Name = gi.Name, Value = gi.Value });
                        }

                        // Builds the SET clause; for fields Nombre and Edad the result is "set
                        // Nombre = @Nombre, Edad = @Edad", with each field bound as a parameter of
                        // the same name.
                        if (i > 0)
                        {
                            sql += ", " + gi.Name + " = @" + gi.Name;
                        }
                        else
                        {
                            sql += "set " + gi.Name + " = @" + gi.Name;
                        }
                        i++;
                    }
                }

                // For table Cliente this yields "update Cliente set Nombre = @Nombre where Id =
                // '<registroId>'", with the Id written into the text rather than passed as a
                // parameter.
                sqlup.Append("update " + objetoDM.Nombre + " " + sql);
                sqlup.Append(" where Id = '" + registroId.ToString() + "'");

                var resp = new SistemaBiz().EjecutarSQL(sqlup.ToString(), param.ToArray());

                if (resp.IsSuccess && !String.IsNullOrEmpty(objetoDM.DisparadorAU))
                {
                    try
                    {
                        // Unlike the before hook, this appends Id to the caller's own list, so a
                        // caller that reuses the list will see the extra item.
                        listaCampos.Add(new GlobalItem("Id", registroId.ToString()));

                        var sistemaBiz = new SistemaBiz();
                        sistemaBiz.EjecutarCodigo(objetoDM.DisparadorAU, objetoDM.Nombre, listaCampos.ToArray());
                    }
                    catch (Exception ex)
                    {
                        return new Response
                        {
                            IsException = true,
                            Message = "AUE - " + ex.Message
                        };
                    }
                }

                // When the update fails, the after hook is skipped and EjecutarSQL's response is
                // returned as is.
                return resp;

            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsException = true,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Finds the table name through the Registro entity keyed by registroId, then uses the
        /// params overload.
        /// </summary>
        public Response Actualizar(Guid registroId, params GlobalItem[] campos)
        {
            try
            {
                var registro = Obtener<Registro>(registroId).Data;

                return Actualizar(registro.Objeto, registroId, campos);


            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsException = true,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Copies the params array into a new list, so any Id generated by the list overload is
        /// added to this copy.
        /// </summary>
        public Response Insertar(string objeto, Guid propietario, params GlobalItem[] campos)
        {
            var list = new List<GlobalItem>();

            foreach (var item in campos)
            {
                list.Add(item);
            }

            return Insertar(objeto, propietario, list);
        }

        /// <summary>
        /// Ensures an Id field, looks up the Objeto, runs DisparadorBI, inserts one row with a
        /// Propietario column, then runs DisparadorAI only when the insert succeeded.
        /// </summary>
        public Response Insertar(string objeto, Guid propietario, List<GlobalItem> listaCampos)
        {
            string sql = "";
            try
            {
                // The Id check ignores case, so "id" or "ID" also counts. Otherwise a new Guid
                // string is appended to the caller's list, and both hooks and the INSERT see it.
                if (!listaCampos.Exists(x => x.Name.ToUpper().Equals("ID")))
                {
                    listaCampos.Add(new GlobalItem("Id", Guid.NewGuid().ToString()));
                }

                var response = new CatalogosBiz().Obtener<Objeto>(x => x.Nombre.Equals(objeto));
                if (response.IsSuccess)
                {
                    var objetoDM = response.Data;
                    if (!String.IsNullOrEmpty(objetoDM.DisparadorBI))
                    {
                        try
                        {
                            var sistemaBiz = new SistemaBiz();
                            sistemaBiz.EjecutarCodigo(objetoDM.DisparadorBI, objetoDM.Nombre, listaCampos.ToArray());
                        }
                        catch (Exception ex)
                        {
                            return new Response
                            {
                                IsException = true,
                                Message = "BIE - " + ex.Message
                            };
                        }
                    }

                    StringBuilder sqlin = new StringBuilder();

                    int i = 0;
                    string s = "";
                    string sv = "";
                    var param = new List<GlobalItem>();

                    //Actualizar los parametros
                    foreach (var gi in listaCampos)
                    {
                        // The first field also emits the Propietario column with its value written
                        // in the text. With fields Nombre and an added Id, s becomes
                        // "Propietario,Nombre,Id" and sv becomes "'<propietario>', @Nombre,@Id".
                        if (i > 0)
                        {
                            s += "," + gi.Name;
                            sv += ",@" + gi.Name;
                        }
                        else
                        {
                            s += "Propietario," + gi.Name;
                            sv += "'" + propietario.ToString() + "', @" + gi.Name;
                        }
                        param.Add(new GlobalItem { Name = gi.Name, Value = gi.Value });
                        i++;
                    }

                    sqlin.Append("insert into " + objetoDM.Nombre + " (" + s + ") ");
                    sqlin.Append("values(" + sv + ")");
                    // Keeps the statement text so the outer catch can append it to the error
                    // message.
                    sql = sql + sqlin.ToString();

                    var resp = new SistemaBiz().EjecutarSQL(sqlin.ToString(), param.ToArray());
                    // The SQL text is appended to InnerException on both success and failure,
                    // separated by " | ".
                    var responseFinal = new Response
                    {
                        IsSuccess = resp.IsSuccess,
                        Message = resp.Message,
                        IsException = resp.IsException,
                        InnerException = resp.InnerException + " | " + sqlin.ToString(),
                    };


                    if (resp.IsSuccess && !String.IsNullOrEmpty(objetoDM.DisparadorAI))
                    {
                        try
                        {
                            var sistemaBiz = new SistemaBiz();
                            sistemaBiz.EjecutarCodigo(objetoDM.DisparadorAI, objetoDM.Nombre, listaCampos.ToArray());
                        }
                        catch (Exception ex)
                        {
                            return new Response
                            {
                                IsException = true,
                                Message = "AIE - " + ex.Message
                            };
                        }
                    }
                    return responseFinal;
                }
                else
                {
                    // The Objeto lookup failed. This response carries only a message that combines
                    // the lookup's Message and InnerException.
                    return new Response
                    {
                        Message = "El objeto " + objeto + " no fue encontrado: " + response.Message + ", " + response.InnerException
                    };
                }

            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsException = true,
                    Message = ex.Message + " | " + sql
                };
            }
        }

        /// <summary>
        /// Finds the table through Registro and reads the row before deleting it. Both DisparadorBD
        /// and DisparadorAD receive that snapshot, since the row is gone once the delete has run.
        /// </summary>
        public Response Eliminar(Guid registroId)
        {
            try
            {
                var bizSistema = new SistemaBiz();
                List<GlobalItem> valoresRegistro = new List<GlobalItem>();


                var registro = Obtener<Registro>(registroId);
                var objeto = Obtener<Objeto>(x => x.Nombre.Equals(registro.Data.Objeto)).Data;

                string sql = "select * from " + registro.Data.Objeto + " where Id = '" + registroId.ToString() + "'";


                var respR = bizSistema.EjecutarSQL(sql);
                // Each column value is stored as text from ToString. If no row matches, the list
                // stays empty and the hooks still run with no fields.
                if (respR.IsSuccess && respR.Data.Rows.Count > 0)
                {
                    var row = respR.Data.Rows[0];
                    foreach(DataColumn c in respR.Data.Columns)
                    {
                        valoresRegistro.Add(new GlobalItem(c.ColumnName, row[c].ToString()));
                    }
                }

                if (!String.IsNullOrEmpty(objeto.DisparadorBD))
                {
                    try
                    {
                        var sistemaBiz = new SistemaBiz();
                        sistemaBiz.EjecutarCodigo(objeto.DisparadorBD, objeto.Nombre, valoresRegistro.ToArray());
                    }
                    catch (Exception ex)
                    {
                        return new Response
                        {
                            IsException = true,
                            Message = "BDE - " + ex.Message
                        };
                    }
                }

                sql = "delete from " + registro.Data.Objeto + " where Id = '" + registroId.ToString() + "'";



                // Unlike update and insert, the after hook here runs whatever the DELETE result
                // was.
                var resp = bizSistema.EjecutarSQL(sql);

                if (!String.IsNullOrEmpty(objeto.DisparadorAD))
                {
                    try
                    {
                        var sistemaBiz = new SistemaBiz();
                        sistemaBiz.EjecutarCodigo(objeto.DisparadorAD, objeto.Nombre, valoresRegistro.ToArray());
                    }
                    catch (Exception ex)
                    {
                        return new Response
                        {
                            IsException = true,
                            Message = "ADE - " + ex.Message
                        };
                    }
                }

                // Only IsSuccess and Message of the DELETE result are carried over.
                return new Response { IsSuccess = resp.IsSuccess, Message = resp.Message };


            }
            catch (Exception ex)
            {
                return new Response
                {
                    IsException = true,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// Selects the listed columns, or "*" when none are given, from the Registro's table for
        /// that Id. For campos "Nombre", "Edad" the column list is "Nombre, Edad".
        /// </summary>
        public Response<DataTable> Obtener(Guid Id, params string[] campos)
        {
            try
            {
                string camposSQL = "*";

                if (campos.Length > 0)
                {
                    int i = 0;
                    foreach (var item in campos)
                    {
                        if (i == 0)
                        {
                            camposSQL = item;
                        }
                        else
                        {
                            camposSQL += ", " + item;
                        }
                        i++;
                    }
                }

                var registro = Obtener<Registro>(Id);

                string sql = "select " + camposSQL + " from " + registro.Data.Objeto + " where Id = '" + Id.ToString() + "'";

                return new SistemaBiz().EjecutarSQL(sql);


            }
            catch (Exception ex)
            {
                return new Response<DataTable>
                {
                    IsException = true,
                    Message = ex.Message
                };
            }
        }
    }
}
