/*
 * Holds a message with subject, content, flags for mail and SMS delivery and an optional Registro
 * link; beside the Remitente and Propietario Guids it has two Usuario references, and this class
 * does not say which matches which.
 */
namespace EvveDor.Pico.Entities
{
    using System;
    
    public class Mensaje
    {
        public System.Guid Id { get; set; }
        public string Asunto { get; set; }
        public int Numero { get; set; }
        public string Contenido { get; set; }
        public bool EsNuevo { get; set; }
        public bool EsSoloTexto { get; set; }
        public bool EnviarCorreo { get; set; }
        public bool EnviarSMS { get; set; }
        /// <summary>
        /// RegistroId and FechaLectura are nullable, so null means no linked Registro and no
        /// recorded read time; EsNuevo is a separate flag not kept in agreement with FechaLectura
        /// here.
        /// </summary>
        public Nullable<System.Guid> RegistroId { get; set; }
        public System.DateTime FechaCreacion { get; set; }
        public Nullable<System.DateTime> FechaLectura { get; set; }
        public System.Guid Remitente { get; set; }
        public System.Guid Propietario { get; set; }
        public bool EsNotificacion { get; set; }
    
        public virtual Usuario Usuario { get; set; }
        public virtual Registro Registro { get; set; }
        public virtual Usuario Usuario1 { get; set; }

        public Mensaje()
        {
        }
    }
}
