-- Base de datos del escritorio web (PostgreSQL): usuarios, roles, pantallas,
-- permisos de cada rol y bitacora. El primer usuario, admin, entra con la
-- contraseña en blanco (respuesta 5) y la fija con actualizaContrasena.

CREATE TABLE "GL_ROL" (
    "nid_rol" serial PRIMARY KEY,
    "cDescripcion" varchar(100) NOT NULL
);

CREATE TABLE "GL_USUARIO" (
    "cUsuario" varchar(50) PRIMARY KEY,
    "cNombre" varchar(100) NOT NULL,
    "cContrasena" varchar(200) NOT NULL DEFAULT '',
    "cSessionId" varchar(10) NOT NULL DEFAULT '',
    "nid_rol" integer NOT NULL REFERENCES "GL_ROL",
    "nActivo" integer NOT NULL,
    "dFechaCambio" timestamp NOT NULL,
    "dfechaActu" timestamp NOT NULL,
    "cUsuModif" varchar(50),
    "cEmail" varchar(100),
    "cLActive" varchar(1) NOT NULL
);

CREATE TABLE "GL_PANTALLA" (
    "nIdPantalla" serial PRIMARY KEY,
    "cNombre" varchar(100),
    "cDescripcion" varchar(200),
    "cNombreT" varchar(100),
    "cUbicacion" varchar(200),
    "cEjeX" varchar(20),
    "cEjeY" varchar(20),
    "cImageU" varchar(200),
    "cImageI" varchar(200),
    "cHeight" varchar(20),
    "cWidth" varchar(20),
    "cVFrHeight" varchar(20),
    "cVleft" varchar(20),
    "cVtop" varchar(20),
    "cDireccion" varchar(200)
);

CREATE TABLE "GL_PERMISO" (
    "nIdPantalla" integer NOT NULL REFERENCES "GL_PANTALLA",
    "nid_rol" integer NOT NULL REFERENCES "GL_ROL",
    "nleer" integer NOT NULL,
    "nguardar" integer NOT NULL,
    "nmodificar" integer NOT NULL,
    "nBorrar" integer NOT NULL,
    "nAdministra" integer NOT NULL,
    PRIMARY KEY ("nIdPantalla", "nid_rol")
);

CREATE TABLE "GL_BITACORA" (
    "nId" bigserial PRIMARY KEY,
    "cUsuario" varchar(50),
    "dFecha" timestamp NOT NULL,
    "cPantalla" varchar(50),
    "cAccion" text,
    "cResultado" text
);

INSERT INTO "GL_ROL" ("cDescripcion") VALUES ('ADMINISTRADOR');
INSERT INTO "GL_USUARIO" ("cUsuario", "cNombre", "cContrasena", "cSessionId", "nid_rol", "nActivo",
    "dFechaCambio", "dfechaActu", "cUsuModif", "cEmail", "cLActive")
VALUES ('admin', 'ADMINISTRADOR', '', '', 1, 1, now(), now(), 'admin', '', 'N');
