/*
 * Generic catalog access through Entity Framework: each method opens its own short-lived
 * Pico_DevEntities context, runs one lookup, query, delete, update or insert against the entity
 * set for T or for the object's runtime type, and disposes the context before returning. Results
 * come back wrapped in Response or Response<T>, and failures inside the try blocks are reported
 * through IsException and InnerException rather than thrown. No state is kept between calls, so
 * entities handed out are no longer tracked, and Actualizar has to attach them again.
 */
using EvveDor.Framework;
using EvveDor.Pico.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace EvveDor.Pico.Data
{
    public static class CatalogosData
    {
        /// <summary>
        /// Looks up one entity by primary key. For Reporte the row is queried by Id with its
        /// ReporteParam collection included, so the parameters are already loaded when the context
        /// is disposed; every other type goes through Find. A missing row gives IsSuccess false,
        /// Data null and no message.
        /// </summary>
        public static Response<T> Obtener<T>(Guid Id) where T : class
        {
            using (var ctx = new Pico_DevEntities())
            {
                try
                {
                    if (typeof(T) == typeof(Reporte))
                    {
                        var reporte = ctx.Reporte.Include(x => x.ReporteParam).Where(x => x.Id == Id).FirstOrDefault();
                        ctx.Set<T>().Find(Id);

                        return new Response<T>()
                        {
                            IsSuccess = reporte != null,
                            Data = reporte as T
                        };
                    }
                    else
                    {
                        // Find uses the key defined for T, and a new context has nothing tracked,
                        // so this always queries the database; a key that is not a single Guid
                        // makes Find throw into the catch below.
                        T data = ctx.Set<T>().Find(Id);
                        return new Response<T>()
                        {
                            IsSuccess = data != null,
                            Data = data
                        };
                    }
                }
                catch (Exception ex)
                {
                    return new Response<T>()
                    {
                        IsException = true,
                        InnerException = ex.InnerException != null ? ex.InnerException.Message : ex.Message
                    };
                }
            }
        }

        /// <summary>
        /// Deletes every row of T that matches the predicate. A null predicate deletes nothing and
        /// returns only the message asking for a condition, so passing null cannot empty a table.
        /// Success is reported even when no row matched.
        /// </summary>
        public static Response Eliminar<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            try
            {
                using (var ctx = new Pico_DevEntities())
                {
                    if (predicate != null)
                    {
                        try
                        {
                            // RemoveRange enumerates the query, loading each matching entity into
                            // the context, and marks all of them Deleted; SaveChanges then issues
                            // one DELETE per entity inside a single transaction.
                            IQueryable<T> comp = ctx.Set<T>().Where(predicate);
                            ctx.Set<T>().RemoveRange(comp);
                            ctx.SaveChanges();

                            var response = new Response() { IsSuccess = true };

                            return response;
                        }
                        catch (Exception ex)
                        {
                            var res = new Response<T>()
                            {
                                IsException = true,
                                InnerException = ex.InnerException != null ? ex.InnerException.Message : ex.Message
                            };

                            return res;
                        }
                    }

                    return new Response<T>()
                    {
                        Message = "Debe especificar una condición"
                    };
                }
            }
            catch (Exception ex)
            {
                var res = new Response<T>()
                {
                    IsException = true,
                    InnerException = ex.InnerException != null ? ex.InnerException.Message : ex.Message
                };

                return res;
            }
        }

        /// <summary>
        /// Returns the first entity matching the predicate, or Data null with IsSuccess false when
        /// none matches. Unlike ObtenerLista, a null predicate runs no query and sets Message to
        /// "Consulta sin filtro".
        /// </summary>
        public static Response<T> Obtener<T>(Expression<Func<T, bool>> predicate) where T : class
        {
            try
            {
                string comentario = "";
                T data;
                using (var ctx = new Pico_DevEntities())
                {
                    if (predicate != null)
                    {
                        data = ctx.Set<T>().Where(predicate).FirstOrDefault();
                    }
                    else
                    {
                        data = null;
                        comentario = "Consulta sin filtro";
                    }
                }

                return new Response<T>()
                {
                    IsSuccess = data != null,
                    Data = data,
                    Message = comentario
                };
            }
            catch (Exception ex)
            {
                // Here Message carries the outer exception text and InnerException the inner one
                // or an empty string, unlike the other methods, which put a single message in
                // InnerException.
                return new Response<T>()
                {
                    IsException = true,
                    Message = ex.Message,
                    InnerException = ex.InnerException != null ? ex.InnerException.Message : ""
                };
            }
        }

        public static Response<List<T>> ObtenerLista<T>(Expression<Func<T, bool>> predicate = null) where T : class
        {
            try
            {
                List<T> data;
                using (var ctx = new Pico_DevEntities())
                {
                    if (predicate != null)
                    {
                        data = ctx.Set<T>().Where(predicate).ToList();
                    }
                    else
                    {
                        data = ctx.Set<T>().ToList();
                    }
                }

                // ToList does not return null, so an empty match still reports IsSuccess true with
                // an empty list; callers check Data.Count to detect no results.
                return new Response<List<T>>()
                {
                    IsSuccess = data != null,
                    Data = data
                };
            }
            catch (Exception ex)
            {
                return new Response<List<T>>()
                {
                    IsException = true,
                    InnerException = ex.InnerException != null ? ex.InnerException.Message : ex.Message
                };
            }
        }

        /// <summary>
        /// Marking the object Modified attaches it to this new context and flags every scalar
        /// property as changed, so the UPDATE writes all columns from obj, including any the caller
        /// left at default values. If no row has obj's key, EF treats the zero affected rows as a
        /// concurrency conflict and the catch reports it.
        /// </summary>
        public static Response Actualizar(object obj)
        {
            using (var ctx = new Pico_DevEntities())
            {
                try
                {
                    ctx.Entry(obj).State = EntityState.Modified;
                    ctx.SaveChanges();
                    return new Response()
                    {
                        IsSuccess = true,
                    };
                }
                catch (Exception ex)
                {
                    return new Response()
                    {
                        IsException = true,
                        InnerException = ex.InnerException != null ? ex.InnerException.Message : ex.Message
                    };
                }
            }
        }

        /// <summary>
        /// The entity set is chosen from obj's runtime type, so one method inserts any entity in
        /// the model. A null obj or a type outside the model fails inside the try.
        /// </summary>
        public static Response Insertar(object obj)
        {
            using (var ctx = new Pico_DevEntities())
            {
                try
                {
                    var tipo = obj.GetType();
                    ctx.Set(tipo).Add(obj);
                    ctx.SaveChanges();

                    return new Response()
                    {
                        IsSuccess = true
                    };
                }
                catch (Exception ex)
                {
                    return new Response()
                    {
                        IsException = true,
                        Message = ex.Message,
                        InnerException = ex.InnerException != null ? ex.InnerException.Message : ""
                    };
                }
            }
        }
    }
}
