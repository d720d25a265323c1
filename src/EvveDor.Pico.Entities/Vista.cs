/*
 * Holds one Vista record: text values, availability and session flags, an owner Guid, creation
 * times, four nullable DateTimes, a minute count, a repetition count, seven bool flags and two
 * nullable TimeSpans. The constructor starts both collections empty; no code here derives or
 * checks any of these values.
 */
using System;
using System.Collections.Generic;

namespace EvveDor.Pico.Entities
{
    public class Vista
    {
        public Vista()
        {
            this.UsuarioVista = new HashSet<UsuarioVista>();
            this.PerfilVista = new HashSet<PerfilVista>();
        }

        public System.Guid Id { get; set; }
        public string Nombre { get; set; }
        public string Etiqueta { get; set; }
        public string Icono { get; set; }
        /// <summary>
        /// ObjetoId is nullable, so a Vista may have no Objeto; the Objeto reference is set
        /// separately and not kept in step with it.
        /// </summary>
        public Nullable<System.Guid> ObjetoId { get; set; }
        public string Contenido { get; set; }
        public bool EsDisponible { get; set; }
        public bool RequiereSesion { get; set; }
        public bool DisponibleConSesion { get; set; }
        public bool DisponibleSinSesion { get; set; }
        public bool EnMenu { get; set; }
        public string Tipo { get; set; }
        public bool UsarComoInicio { get; set; }
        public bool AccesoControlado { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public System.DateTime FechaModificacion { get; set; }
        /// <summary>
        /// Propietario is required here, unlike the nullable one on Usuario; the Usuario reference
        /// is not tied to it in this class.
        /// </summary>
        public System.Guid Propietario { get; set; }
        /// <summary>
        /// All four DateTimes and both TimeSpans accept null, and no order between start and end
        /// values is enforced.
        /// </summary>
        public Nullable<System.DateTime> FechaInicioEjecucion { get; set; }
        public Nullable<System.DateTime> FechaFinEjecucion { get; set; }
        public Nullable<System.DateTime> FechaUltimaEjecucion { get; set; }
        public Nullable<System.DateTime> FechaSiguienteEjecucion { get; set; }
        /// <summary>
        /// Both ints have no range check, so zero or negative values are stored as given.
        /// </summary>
        public int FrecuenciaMinutos { get; set; }
        public int Repeticiones { get; set; }
        public bool Lu { get; set; }
        public bool Ma { get; set; }
        public bool Mi { get; set; }
        public bool Ju { get; set; }
        public bool Vi { get; set; }
        public bool Sa { get; set; }
        public bool Do { get; set; }
        public Nullable<System.TimeSpan> HoraInicioEjecucion { get; set; }
        public Nullable<System.TimeSpan> HoraFinEjecucion { get; set; }
        public bool Activa { get; set; }

        public virtual Objeto Objeto { get; set; }
        public virtual Usuario Usuario { get; set; }
        public virtual ICollection<UsuarioVista> UsuarioVista { get; set; }
        public virtual ICollection<PerfilVista> PerfilVista { get; set; }
    }
}
