namespace EvveDor.Pico.WebPortal
{
    /// <summary>
    /// Numeric values follow declaration order, so inserting or reordering members renumbers later
    /// ones.
    /// </summary>
    public enum EventLogType
    {
        LOGIN, VIEW, OBJ_LIST, OBJ_DETAIL, OBJ_PROPERTIES, OBJ_INSERT, OBJ_UPDATE, OBJ_DELETE, RECORD, ACTION, API, APIEX, TSK, DETAIL, PROC, EXCEPTION, ERROR, ERROR_DB, ERROR_SYS, DEBUG, INFO, WARNING, CUSTOM
    }

    /// <summary>
    /// Tipos de archivo (Manejador de clases, para la exportación)
    /// </summary>
    public enum FileType
    {
        XLSX, CSV
    }
}
