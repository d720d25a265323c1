-- EvveDor PICo: esquema de la base de datos (SQL Server). El stand-in de SQL Server lo carga en una base vacía.
CREATE TABLE dbo.[ListaGenerica] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Tipo] int NOT NULL DEFAULT 0,
    [Activo] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL
);
GO

CREATE TABLE dbo.[ListaGenericaVal] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [ListaGenericaId] uniqueidentifier NOT NULL,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Valor] nvarchar(max) NULL,
    [Grupo] nvarchar(max) NULL,
    [Extra] nvarchar(max) NULL,
    [Tipo] int NOT NULL DEFAULT 0,
    [Color] nvarchar(max) NULL,
    [Secuencia] int NOT NULL DEFAULT 0,
    [Activo] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL
);
GO

CREATE TABLE dbo.[ListaSeleccion] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [ObjetoPropId] uniqueidentifier NOT NULL,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Valor] nvarchar(max) NULL,
    [Grupo] nvarchar(max) NULL,
    [Extra] nvarchar(max) NULL,
    [Tipo] int NOT NULL DEFAULT 0,
    [Color] nvarchar(max) NULL,
    [Secuencia] int NOT NULL DEFAULT 0,
    [Activo] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL
);
GO

CREATE TABLE dbo.[Objeto] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Prefijo] nvarchar(max) NULL,
    [Etiqueta] nvarchar(max) NULL,
    [Icono] nvarchar(max) NULL,
    [UsaNombre] bit NOT NULL DEFAULT 0,
    [EtiquetaNombre] nvarchar(max) NULL,
    [AyudaNombre] nvarchar(max) NULL,
    [EsBloqueado] bit NOT NULL DEFAULT 0,
    [EsVisible] bit NOT NULL DEFAULT 0,
    [EsDetalle] bit NOT NULL DEFAULT 0,
    [EsRelacionado] bit NOT NULL DEFAULT 0,
    [AccesoControlado] bit NOT NULL DEFAULT 0,
    [SentenciaPersonalizada] bit NOT NULL DEFAULT 0,
    [SentenciaLista] nvarchar(max) NULL,
    [SentenciaRelacionados] nvarchar(max) NULL,
    [SentenciaCampos] nvarchar(max) NULL,
    [SentenciaFiltro] nvarchar(max) NULL,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL,
    [RegistrosListado] int NOT NULL DEFAULT 0,
    [RegistrosRelacionados] int NOT NULL DEFAULT 0,
    [DisparadorAI] nvarchar(max) NULL,
    [DisparadorBI] nvarchar(max) NULL,
    [DisparadorAU] nvarchar(max) NULL,
    [DisparadorBU] nvarchar(max) NULL,
    [DisparadorAD] nvarchar(max) NULL,
    [DisparadorBD] nvarchar(max) NULL
);
GO

CREATE TABLE dbo.[ObjetoListado] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [ObjetoId] uniqueidentifier NOT NULL,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Valor] nvarchar(max) NULL,
    [Grupo] nvarchar(max) NULL,
    [Extra] nvarchar(max) NULL,
    [Tipo] int NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL
);
GO

CREATE TABLE dbo.[ObjetoProp] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [ObjetoId] uniqueidentifier NOT NULL,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Etiqueta] nvarchar(max) NULL,
    [Ayuda] nvarchar(max) NULL,
    [Tipo] int NOT NULL DEFAULT 0,
    [ValorDefault] nvarchar(max) NULL,
    [RegExp] nvarchar(max) NULL,
    [MaxLng] int NOT NULL DEFAULT 0,
    [MaxVal] decimal(18, 2) NOT NULL DEFAULT 0,
    [MinVal] decimal(18, 2) NOT NULL DEFAULT 0,
    [EsRequerido] bit NOT NULL DEFAULT 0,
    [ObjetoRefId] uniqueidentifier NULL,
    [SentenciaRelacionados] nvarchar(max) NULL,
    [SentenciaCampos] nvarchar(max) NULL,
    [Formula] nvarchar(max) NULL,
    [Grupo] nvarchar(max) NULL,
    [Secuencia] int NOT NULL DEFAULT 0,
    [Columna] int NOT NULL DEFAULT 0,
    [Fila] int NOT NULL DEFAULT 0,
    [Opcion] int NOT NULL DEFAULT 0,
    [EsVisible] bit NOT NULL DEFAULT 0,
    [EsEditable] bit NOT NULL DEFAULT 0,
    [EnLista] bit NOT NULL DEFAULT 0,
    [EnRelacionados] bit NOT NULL DEFAULT 0,
    [AplicaFiltro] bit NOT NULL DEFAULT 0,
    [GeneraAcceso] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL,
    [EsUnico] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[Parametro] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Etiqueta] nvarchar(max) NULL,
    [Valor] nvarchar(max) NULL,
    [Grupo] nvarchar(max) NULL,
    [Extra] nvarchar(max) NULL,
    [Tipo] int NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE())
);
GO

CREATE TABLE dbo.[Perfil] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Descripcion] nvarchar(max) NULL,
    [EsDisponible] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NULL
);
GO

CREATE TABLE dbo.[Registro] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Folio] nvarchar(max) NULL,
    [Objeto] nvarchar(max) NULL,
    [Extra] nvarchar(max) NULL,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE())
);
GO

CREATE TABLE dbo.[Reporte] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Etiqueta] nvarchar(max) NULL,
    [Icono] nvarchar(max) NULL,
    [Consulta] nvarchar(max) NULL,
    [EsDisponible] bit NOT NULL DEFAULT 0,
    [RequiereSesion] bit NOT NULL DEFAULT 0,
    [DisponibleConSesion] bit NOT NULL DEFAULT 0,
    [DisponibleSinSesion] bit NOT NULL DEFAULT 0,
    [EnMenu] bit NOT NULL DEFAULT 0,
    [Tipo] nvarchar(max) NULL,
    [AccesoControlado] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL
);
GO

CREATE TABLE dbo.[ReporteParam] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [ReporteId] uniqueidentifier NOT NULL,
    [Nombre] nvarchar(max) NULL,
    [Etiqueta] nvarchar(max) NULL,
    [Ayuda] nvarchar(max) NULL,
    [Tipo] int NOT NULL DEFAULT 0,
    [ValorDefault] nvarchar(max) NULL,
    [RegExp] nvarchar(max) NULL,
    [MaxLng] int NOT NULL DEFAULT 0,
    [MaxVal] decimal(18, 2) NOT NULL DEFAULT 0,
    [MinVal] decimal(18, 2) NOT NULL DEFAULT 0,
    [EsRequerido] bit NOT NULL DEFAULT 0,
    [ObjetoRefId] uniqueidentifier NULL,
    [Formula] nvarchar(max) NULL,
    [Grupo] nvarchar(max) NULL,
    [Secuencia] int NOT NULL DEFAULT 0,
    [Columna] int NOT NULL DEFAULT 0,
    [Fila] int NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL
);
GO

CREATE TABLE dbo.[Usuario] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Externo] nvarchar(max) NULL,
    [EsMaster] bit NOT NULL DEFAULT 0,
    [EsConfirmado] bit NOT NULL DEFAULT 0,
    [EsActivo] bit NOT NULL DEFAULT 1,
    [Correo] nvarchar(max) NULL,
    [Passwd] nvarchar(max) NULL,
    [TelMovil] nvarchar(max) NULL,
    [TelFijo] nvarchar(max) NULL,
    [Avatar] nvarchar(max) NULL,
    [Token] nvarchar(max) NULL,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Perfil] uniqueidentifier NOT NULL DEFAULT '10000000-0000-0000-0000-000000000001',
    [Propietario] uniqueidentifier NULL,
    [Uname] nvarchar(max) NULL,
    [Tipodecuenta] nvarchar(50) NULL
);
GO

CREATE TABLE dbo.[UsuarioObjeto] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [UsuarioId] uniqueidentifier NOT NULL,
    [ObjetoId] uniqueidentifier NOT NULL,
    [Acceso] int NOT NULL DEFAULT 0,
    [EnPrincipal] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[UsuarioRegistro] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [UsuarioId] uniqueidentifier NOT NULL,
    [RegistroId] uniqueidentifier NOT NULL,
    [Acceso] int NOT NULL DEFAULT 0,
    [Denegar] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE())
);
GO

CREATE TABLE dbo.[UsuarioReporte] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [UsuarioId] uniqueidentifier NOT NULL,
    [ReporteId] uniqueidentifier NOT NULL,
    [Acceso] int NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[UsuarioVista] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [UsuarioId] uniqueidentifier NOT NULL,
    [VistaId] uniqueidentifier NOT NULL,
    [Acceso] int NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[Vista] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Etiqueta] nvarchar(max) NULL,
    [Icono] nvarchar(max) NULL,
    [ObjetoId] uniqueidentifier NULL,
    [Contenido] nvarchar(max) NULL,
    [EsDisponible] bit NOT NULL DEFAULT 0,
    [RequiereSesion] bit NOT NULL DEFAULT 0,
    [DisponibleConSesion] bit NOT NULL DEFAULT 0,
    [DisponibleSinSesion] bit NOT NULL DEFAULT 0,
    [EnMenu] bit NOT NULL DEFAULT 0,
    [Tipo] nvarchar(max) NULL,
    [UsarComoInicio] bit NOT NULL DEFAULT 0,
    [AccesoControlado] bit NOT NULL DEFAULT 0,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()),
    [Propietario] uniqueidentifier NOT NULL,
    [FechaInicioEjecucion] datetime NULL,
    [FechaFinEjecucion] datetime NULL,
    [FechaUltimaEjecucion] datetime NULL,
    [FechaSiguienteEjecucion] datetime NULL,
    [FrecuenciaMinutos] int NOT NULL DEFAULT 0,
    [Repeticiones] int NOT NULL DEFAULT 0,
    [Lu] bit NOT NULL DEFAULT 0,
    [Ma] bit NOT NULL DEFAULT 0,
    [Mi] bit NOT NULL DEFAULT 0,
    [Ju] bit NOT NULL DEFAULT 0,
    [Vi] bit NOT NULL DEFAULT 0,
    [Sa] bit NOT NULL DEFAULT 0,
    [Do] bit NOT NULL DEFAULT 0,
    [HoraInicioEjecucion] time NULL,
    [HoraFinEjecucion] time NULL,
    [Activa] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[DatosTemporales] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [NombreProceso] nvarchar(max) NULL,
    [FechaProceso] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [EtapaProceso] int NOT NULL DEFAULT 0,
    [Secuencia] int NOT NULL DEFAULT 0,
    [D01] nvarchar(max) NULL,
    [D02] nvarchar(max) NULL,
    [D03] nvarchar(max) NULL,
    [D04] nvarchar(max) NULL,
    [D05] nvarchar(max) NULL,
    [D06] nvarchar(max) NULL,
    [D07] nvarchar(max) NULL,
    [D08] nvarchar(max) NULL,
    [D09] nvarchar(max) NULL,
    [D10] nvarchar(max) NULL,
    [D11] nvarchar(max) NULL,
    [D12] nvarchar(max) NULL,
    [D13] nvarchar(max) NULL,
    [D14] nvarchar(max) NULL,
    [D15] nvarchar(max) NULL,
    [D16] nvarchar(max) NULL,
    [D17] nvarchar(max) NULL,
    [D18] nvarchar(max) NULL,
    [D19] nvarchar(max) NULL,
    [D20] nvarchar(max) NULL
);
GO

CREATE TABLE dbo.[Mensaje] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Asunto] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Contenido] nvarchar(max) NULL,
    [EsNuevo] bit NOT NULL DEFAULT 0,
    [EsSoloTexto] bit NOT NULL DEFAULT 0,
    [EnviarCorreo] bit NOT NULL DEFAULT 0,
    [EnviarSMS] bit NOT NULL DEFAULT 0,
    [RegistroId] uniqueidentifier NULL,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaLectura] datetime NULL,
    [Remitente] uniqueidentifier NOT NULL,
    [Propietario] uniqueidentifier NOT NULL,
    [EsNotificacion] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[Evento] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Tipo] nvarchar(max) NULL,
    [Procedimiento] nvarchar(max) NULL,
    [Tag] nvarchar(max) NULL,
    [InfoSesion] nvarchar(max) NULL,
    [InfoEvento] nvarchar(max) NULL,
    [FechaHora] datetime NOT NULL DEFAULT (GETDATE()),
    [Referencia] nvarchar(max) NULL
);
GO

CREATE TABLE dbo.[PerfilObjeto] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [PerfilId] uniqueidentifier NOT NULL,
    [ObjetoId] uniqueidentifier NOT NULL,
    [Acceso] int NOT NULL DEFAULT 0,
    [EnPrincipal] bit NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[PerfilVista] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [PerfilId] uniqueidentifier NOT NULL,
    [VistaId] uniqueidentifier NOT NULL,
    [Acceso] int NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.[Logs] (
    [Id] uniqueidentifier NOT NULL PRIMARY KEY,
    [Nombre] nvarchar(max) NULL,
    [Numero] int NOT NULL DEFAULT 0,
    [Folio] nvarchar(max) NULL,
    [Proceso] nvarchar(max) NULL,
    [Detalle] nvarchar(max) NULL,
    [Data] nvarchar(max) NULL,
    [Tipo] nvarchar(50) NULL,
    [Propietario] uniqueidentifier NULL,
    [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()),
    [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE())
);
GO

-- Nombre de un registro por su Id (RECNAME en las sentencias de listado)
CREATE FUNCTION dbo.NombrePorId (@Id uniqueidentifier)
RETURNS nvarchar(max)
AS
BEGIN
    RETURN (SELECT TOP 1 ISNULL(Nombre, Folio) FROM dbo.Registro WHERE Id = @Id);
END
GO

-- Crea un objeto: su fila en Objeto, su tabla, y los disparadores que llevan su Registro con folio del prefijo
CREATE PROCEDURE dbo.CrearObjeto
    @Nombre nvarchar(100), @Etiqueta nvarchar(250), @Prefijo nvarchar(10), @Icono nvarchar(100),
    @Propietario uniqueidentifier, @UsaNombre bit, @EtiquetaNombre nvarchar(250)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @sql nvarchar(max);
    INSERT INTO dbo.Objeto (Id, Nombre, Prefijo, Etiqueta, Icono, UsaNombre, EtiquetaNombre, EsVisible, Propietario, RegistrosListado, RegistrosRelacionados)
    VALUES (NEWID(), @Nombre, @Prefijo, @Etiqueta, @Icono, ISNULL(@UsaNombre, 0), @EtiquetaNombre, 1, @Propietario, 50, 10);
    SET @sql = CONCAT('CREATE TABLE dbo.', @Nombre, ' ([Id] uniqueidentifier NOT NULL PRIMARY KEY, [Nombre] nvarchar(max) NULL, [Numero] int NOT NULL DEFAULT 0, ',
        '[Folio] nvarchar(50) NULL, [Propietario] uniqueidentifier NULL, [FechaCreacion] datetime NOT NULL DEFAULT (GETDATE()), [FechaModificacion] datetime NOT NULL DEFAULT (GETDATE()))');
    EXEC (@sql);
    SET @sql = CONCAT('CREATE TRIGGER dbo.', @Nombre, '_Registro ON dbo.', @Nombre, ' AFTER INSERT AS BEGIN SET NOCOUNT ON; ',
        'INSERT INTO dbo.Registro (Id, Nombre, Folio, Objeto, FechaCreacion, FechaModificacion) ',
        'SELECT i.Id, i.Nombre, CONCAT(''', @Prefijo, '-'', (SELECT COUNT(*) FROM dbo.Registro WHERE Objeto = ''', @Nombre, ''') + 1), ''', @Nombre, ''', GETDATE(), GETDATE() FROM inserted i; ',
        'UPDATE dbo.', @Nombre, ' SET Folio = (SELECT r.Folio FROM dbo.Registro r WHERE r.Id = dbo.', @Nombre, '.Id), ',
        'Numero = (SELECT COUNT(*) FROM dbo.Registro WHERE Objeto = ''', @Nombre, ''') WHERE Id IN (SELECT Id FROM inserted); END');
    EXEC (@sql);
    SET @sql = CONCAT('CREATE TRIGGER dbo.', @Nombre, '_RegistroAU ON dbo.', @Nombre, ' AFTER UPDATE AS BEGIN SET NOCOUNT ON; ',
        'UPDATE dbo.Registro SET Nombre = (SELECT i.Nombre FROM inserted i WHERE i.Id = dbo.Registro.Id), FechaModificacion = GETDATE() WHERE Id IN (SELECT Id FROM inserted); END');
    EXEC (@sql);
    SET @sql = CONCAT('CREATE TRIGGER dbo.', @Nombre, '_RegistroAD ON dbo.', @Nombre, ' AFTER DELETE AS BEGIN SET NOCOUNT ON; ',
        'DELETE FROM dbo.Registro WHERE Id IN (SELECT Id FROM deleted); END');
    EXEC (@sql);
END
GO

-- Datos iniciales: los perfiles, el usuario maestro (admin / Pico2026!) y los objetos en los que el programa inserta por nombre
INSERT INTO dbo.Perfil (Id, Nombre, Descripcion, EsDisponible) VALUES ('10000000-0000-0000-0000-000000000000', N'Administrador', N'Administrador del portal', 1);
INSERT INTO dbo.Perfil (Id, Nombre, Descripcion, EsDisponible) VALUES ('10000000-0000-0000-0000-000000000001', N'Usuario', N'Usuario del portal', 1);
INSERT INTO dbo.Usuario (Id, Nombre, EsMaster, EsConfirmado, EsActivo, Correo, Passwd, Perfil, Uname, Tipodecuenta)
VALUES ('00000000-0000-0000-0000-000000000000', N'Administrador', 1, 1, 1, N'admin@pico.local', N'lnaTtyeYAIvriSK/piOPg+BlIsisvAbiNeeuirPlLsU=', '10000000-0000-0000-0000-000000000000', N'admin', N'Local');
INSERT INTO dbo.Objeto (Id, Nombre, Prefijo, Etiqueta, Icono, EsVisible, Propietario) VALUES (NEWID(), N'Usuario', N'USR', N'Usuario', N'user', 1, '00000000-0000-0000-0000-000000000000');
INSERT INTO dbo.Objeto (Id, Nombre, Prefijo, Etiqueta, Icono, EsVisible, Propietario) VALUES (NEWID(), N'Logs', N'LOG', N'Logs', N'list', 0, '00000000-0000-0000-0000-000000000000');
GO
