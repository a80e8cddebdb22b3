/*** Substitut de l'script del fabricant: base de dades de la planta amb les taules de configuració; DBMaquines canvia NOM_DB pel nom ***/
CREATE DATABASE [NOM_DB]
GO
USE [NOM_DB]
GO
CREATE TABLE dbo.CFG_Linies(
    Id int IDENTITY(1,1) PRIMARY KEY,
    Nom nvarchar(100),
    IpAxxon nvarchar(100)
)
GO
CREATE TABLE dbo.CFG_Maquines(
    Id int IDENTITY(1,1) PRIMARY KEY,
    Nom nvarchar(100),
    Linia int,
    Tipus int,
    Conjunt bit,
    Magatzems nvarchar(100),
    Cameres nvarchar(100),
    Ca nvarchar(100),
    Es nvarchar(100),
    En nvarchar(100)
)
GO
CREATE TABLE dbo.CFG_SubMaquines(
    Id int IDENTITY(1,1) PRIMARY KEY,
    MaquinaPare int,
    Nom nvarchar(100),
    Tipus int,
    Ca nvarchar(100),
    Es nvarchar(100),
    En nvarchar(100),
    Cameres nvarchar(100),
    MaquinaVia int,
    MaquinaMXP int
)
GO
