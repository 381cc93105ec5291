-- Esquema de la base de datos de licencias que usa ADLicencia (SQL Server)

CREATE TABLE dbo.cEstados (
    IDEstado INT NOT NULL PRIMARY KEY,
    NombreEstado NVARCHAR(50) NOT NULL
)

CREATE TABLE dbo.cClientes (
    RFC NVARCHAR(13) NOT NULL PRIMARY KEY,
    Domicilio NVARCHAR(250) NULL,
    Calle NVARCHAR(150) NULL,
    NoInt INT NULL,
    NoExt INT NULL,
    Colonia NVARCHAR(150) NULL,
    CP NVARCHAR(10) NULL,
    Estado INT NULL,
    Email NVARCHAR(150) NULL,
    Telefono NVARCHAR(30) NULL,
    RazonSocial NVARCHAR(250) NULL,
    NombreContacto NVARCHAR(150) NULL
)

CREATE TABLE dbo.HID_Serie (
    HWID NVARCHAR(100) NOT NULL PRIMARY KEY,
    Serie NVARCHAR(50) NOT NULL,
    TipoLicencia INT NOT NULL,
    FechaInicio DATETIME NOT NULL,
    FechaFin DATETIME NULL,
    RFC NVARCHAR(13) NULL
)

CREATE TABLE dbo.cCodigosActivacion (
    Serie NVARCHAR(50) NOT NULL PRIMARY KEY,
    FechaActivacion DATETIME NULL
)

CREATE TABLE dbo.ConfiguracionSMTP (
    DireccionServidorSMTP NVARCHAR(150) NOT NULL,
    NombreUsuario NVARCHAR(150) NULL,
    Contrasenia NVARCHAR(150) NULL,
    Puerto INT NOT NULL,
    UtilizaSSL BIT NOT NULL,
    DireccionDesde NVARCHAR(150) NOT NULL,
    NombreAMostrar NVARCHAR(150) NULL,
    EsValorSistema BIT NOT NULL
)

CREATE TABLE dbo.ConfiguracionSMTP_ALICE (
    DireccionServidorSMTP NVARCHAR(150) NOT NULL,
    NombreUsuario NVARCHAR(150) NULL,
    Contrasenia NVARCHAR(150) NULL,
    Puerto INT NOT NULL,
    UtilizaSSL BIT NOT NULL,
    DireccionDesde NVARCHAR(150) NOT NULL,
    NombreAMostrar NVARCHAR(150) NULL,
    EsValorSistema BIT NOT NULL
)

CREATE TABLE dbo.cInteresadosClientesNuevos (
    Email NVARCHAR(150) NOT NULL PRIMARY KEY,
    NombreCompleto NVARCHAR(150) NOT NULL
)

INSERT INTO dbo.cEstados (IDEstado, NombreEstado) VALUES
    (1, 'Aguascalientes'), (2, 'Baja California'), (3, 'Baja California Sur'), (4, 'Campeche'),
    (5, 'Coahuila'), (6, 'Colima'), (7, 'Chiapas'), (8, 'Chihuahua'),
    (9, 'Ciudad de México'), (10, 'Durango'), (11, 'Guanajuato'), (12, 'Guerrero'),
    (13, 'Hidalgo'), (14, 'Jalisco'), (15, 'México'), (16, 'Michoacán'),
    (17, 'Morelos'), (18, 'Nayarit'), (19, 'Nuevo León'), (20, 'Oaxaca'),
    (21, 'Puebla'), (22, 'Querétaro'), (23, 'Quintana Roo'), (24, 'San Luis Potosí'),
    (25, 'Sinaloa'), (26, 'Sonora'), (27, 'Tabasco'), (28, 'Tamaulipas'),
    (29, 'Tlaxcala'), (30, 'Veracruz'), (31, 'Yucatán'), (32, 'Zacatecas')
