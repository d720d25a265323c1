/*
 * Answers per-user access checks on an Objeto and fetches a single record from a dynamic table as
 * a DataRow. It uses CatalogosBiz to resolve entities and SistemaBiz.EjecutarSQL to read the
 * table. Each method catches exceptions and returns them as a Response with IsException set.
 */
using EvveDor.Framework;
using EvveDor.Pico.Entities;
using System;
using System.Data;
using System.Linq;
using EvveDor.Pico.Data;

namespace EvveDor.Pico.Biz
{
    public class PicoBiz
    {
        /// <summary>
        /// IsSuccess means access is allowed and Data holds the permission level. If the Objeto is
        /// not access-controlled, or the user is master, the result is allowed with level 0.
        /// Otherwise a UsuarioObjeto row for this user and object is required: Acceso 0 denies with
        /// level 0, and Acceso 3 allows with level 3.
        /// </summary>
        public Response<int> TieneAccesoObjeto(Guid usuarioId, Guid objetoId)
        {
            try
            {


                var catalogosBiz = new CatalogosBiz();

                var objeto = catalogosBiz.Obtener<Objeto>(objetoId);
                var usuario = catalogosBiz.Obtener<Usuario>(usuarioId);

                int usuarioPermiso = 0;
                bool respAcceso = true;


                if (objeto.Data.AccesoControlado && !usuario.Data.EsMaster)
                {
                    var objetoDM = objeto.Data;
                    var respUO = catalogosBiz.Obtener<UsuarioObjeto>(x => x.ObjetoId == objetoDM.Id && x.UsuarioId == usuarioId);
                    respAcceso = respUO.IsSuccess;
                    if (respAcceso)
                    {
                        if (respUO.Data.Acceso < 1)
                        {
                            respAcceso = false;
                        }
                        else { usuarioPermiso = respUO.Data.Acceso; }
                    }
                }
                return new Response<int>
                {
                    IsSuccess = respAcceso,
                    Data = usuarioPermiso
                };

            }
            catch (Exception ex)
            {
                return new Response<int>
                {

                    IsException = true,
                    Message = ex.Message

                };
            }
        }

        /// <summary>
        /// Resolves the table name from the Registro with this Id and returns the first row. With
        /// no matching row, Data stays unset and the query's Message and IsException are passed on.
        /// </summary>
        public Response<DataRow> ObtenerRegistro(Guid registroId)
        {
            try
            {
                CatalogosBiz catalogosBiz = new CatalogosBiz();
                var registro = catalogosBiz.Obtener<Registro>(registroId);

                var result = new SistemaBiz().EjecutarSQL("select * from " + registro.Data.Objeto + " where Id = '" + registroId.ToString() + "'");

                if (result.IsSuccess && result.Data.Rows.Count > 0)
                {
                    return new Response<DataRow>
                    {
                        IsSuccess = true,
                        Data = result.Data.Rows[0]
                    };
                }
                return new Response<DataRow>
                {
                    Message = result.Message,
                    IsException = result.IsException
                };


            }
            catch (Exception ex)
            {
                return new Response<DataRow>
                {
                    Message = ex.Message,
                    IsException = true
                };
            }
        }

        /// <summary>
        /// Finds the Registro whose Folio equals the text exactly, then reads its row by the
        /// Registro's Id. A failed Registro lookup returns that lookup's Message and IsException.
        /// </summary>
        public Response<DataRow> ObtenerRegistro(string folio)
        {
            try
            {
                CatalogosBiz catalogosBiz = new CatalogosBiz();
                var registro = catalogosBiz.Obtener<Registro>(x => x.Folio.Equals(folio));

                if(registro.IsSuccess)
                {
                    var result = new SistemaBiz().EjecutarSQL("select * from " + registro.Data.Objeto + " where Id = '" + registro.Data.Id.ToString() + "'");

                    if (result.IsSuccess && result.Data.Rows.Count > 0)
                    {
                        return new Response<DataRow>
                        {
                            IsSuccess = true,
                            Data = result.Data.Rows[0]
                        };
                    }
                    return new Response<DataRow>
                    {
                        Message = result.Message,
                        IsException = result.IsException
                    };
                }
                else
                {
                    return new Response<DataRow>
                    {
                        Message = registro.Message,
                        IsException = registro.IsException
                    };
                }                


            }
            catch (Exception ex)
            {
                return new Response<DataRow>
                {
                    Message = ex.Message,
                    IsException = true
                };
            }
        }

        public Response<DataRow> ObtenerRegistro(string objeto, string campo, string valor)
        {
            try
            {

                var result = new SistemaBiz().EjecutarSQL("select * from " + objeto + " where " + campo + " = @valor", new GlobalItem { Name = "valor", Value = valor ?? "" });

                if (result.IsSuccess && result.Data.Rows.Count > 0)
                {
                    return new Response<DataRow>
                    {
                        IsSuccess = true,
                        Data = result.Data.Rows[0]
                    };
                }
                return new Response<DataRow>
                {
                    Message = result.Message,
                    IsException = result.IsException
                };                


            }
            catch (Exception ex)
            {
                return new Response<DataRow>
                {
                    Message = ex.Message,
                    IsException = true
                };
            }
        }
    }
}
