/*** Substitut de l'script del fabricant: taules d'una màquina; el tipus dels noms es canvia pel nom ***/
CREATE TABLE dbo.[MXP_Sortida2_Dades](
    Id int IDENTITY(1,1) PRIMARY KEY,
    DataHora datetime NOT NULL DEFAULT GETDATE(),
    EstatId tinyint,
    InfoId smallint,
    ProducteId smallint,
    CaixesTotals int
)
GO
CREATE TABLE dbo.[MXP_Sortida2_Estats](
    Id int IDENTITY(1,1) PRIMARY KEY,
    Inici datetime,
    Duracio time(7),
    Final datetime,
    EstatId tinyint,
    InfoId smallint,
    ProducteId smallint,
    CaixesTotals int
)
GO
