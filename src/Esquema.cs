/*
 * Defines the whole SQLite schema as migration text: users, key/value settings and an action log,
 * then patients and everything that hangs off them, namely consultations, appointments,
 * prescriptions with their line items, and attached documents. Patient-owned rows are removed
 * along with their patient through ON DELETE CASCADE. Rows that only point at a consultation
 * survive its deletion, with that link set to NULL. SQLite applies these actions only while
 * foreign-key enforcement is on for the connection. recetas.folio is unique across the whole
 * table. citas.estado and documentos.categoria are free text whose allowed values appear only in
 * comments, with no CHECK constraint.
 */
namespace NorroRa;

/// <summary>
/// Esquema de NorroRa. Cada cadena es una migración en orden.
/// </summary>
internal static class Esquema
{
    /// <summary>
    /// The + joins the two raw string literals into a single element, so the array holds one
    /// migration that creates every table at once. Raw literals drop the indentation common to
    /// their lines, as set by the closing quotes. Timestamps default to
    /// datetime('now','localtime'), giving local 'YYYY-MM-DD HH:MM:SS' text that sorts
    /// chronologically, so the (paciente_id, fecha) indexes order a patient's rows by date.
    /// consultas.cita_id has no REFERENCES clause. NOCASE folds only ASCII letters, so 'Á' and 'á'
    /// still differ in pacientes_nombre.
    /// </summary>
    public static readonly string[] Migraciones =
    [
        """
        CREATE TABLE usuarios (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          nombre TEXT NOT NULL,
          rol TEXT NOT NULL,
          nip TEXT NOT NULL,
          activo INTEGER NOT NULL DEFAULT 1,
          creado TEXT NOT NULL DEFAULT (datetime('now','localtime'))
        );
        CREATE TABLE config (clave TEXT PRIMARY KEY, valor TEXT NOT NULL);
        CREATE TABLE bitacora (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          fecha TEXT NOT NULL DEFAULT (datetime('now','localtime')),
          usuario TEXT NOT NULL,
          accion TEXT NOT NULL,
          detalle TEXT NOT NULL DEFAULT ''
        );
        """ +
        """
        CREATE TABLE pacientes (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          nombre TEXT NOT NULL,
          apellidos TEXT NOT NULL DEFAULT '',
          nacimiento TEXT,                    -- YYYY-MM-DD
          sexo TEXT NOT NULL DEFAULT '',      -- F | M | ''
          telefono TEXT NOT NULL DEFAULT '',
          correo TEXT NOT NULL DEFAULT '',
          direccion TEXT NOT NULL DEFAULT '',
          curp TEXT NOT NULL DEFAULT '',
          ocupacion TEXT NOT NULL DEFAULT '',
          contacto_emergencia TEXT NOT NULL DEFAULT '',
          tipo_sangre TEXT NOT NULL DEFAULT '',
          alergias TEXT NOT NULL DEFAULT '',
          heredofamiliares TEXT NOT NULL DEFAULT '',
          patologicos TEXT NOT NULL DEFAULT '',
          no_patologicos TEXT NOT NULL DEFAULT '',
          gineco TEXT NOT NULL DEFAULT '',
          medicamentos TEXT NOT NULL DEFAULT '',
          notas TEXT NOT NULL DEFAULT '',
          activo INTEGER NOT NULL DEFAULT 1,
          creado TEXT NOT NULL DEFAULT (datetime('now','localtime')),
          actualizado TEXT NOT NULL DEFAULT (datetime('now','localtime'))
        );
        CREATE INDEX pacientes_nombre ON pacientes (nombre COLLATE NOCASE, apellidos COLLATE NOCASE);
        CREATE TABLE consultas (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          paciente_id INTEGER NOT NULL REFERENCES pacientes(id) ON DELETE CASCADE,
          cita_id INTEGER,
          fecha TEXT NOT NULL DEFAULT (datetime('now','localtime')),
          medico TEXT NOT NULL,
          motivo TEXT NOT NULL DEFAULT '',
          padecimiento TEXT NOT NULL DEFAULT '',
          exploracion TEXT NOT NULL DEFAULT '',
          peso REAL, talla REAL, ta_sis INTEGER, ta_dia INTEGER, fc INTEGER, fr INTEGER, temp REAL, sat INTEGER, glucosa INTEGER,
          diagnostico TEXT NOT NULL DEFAULT '',
          plan TEXT NOT NULL DEFAULT '',
          notas TEXT NOT NULL DEFAULT ''
        );
        CREATE INDEX consultas_paciente ON consultas (paciente_id, fecha);
        CREATE TABLE citas (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          paciente_id INTEGER NOT NULL REFERENCES pacientes(id) ON DELETE CASCADE,
          fecha TEXT NOT NULL,                -- YYYY-MM-DD
          hora TEXT NOT NULL,                 -- HH:MM
          duracion INTEGER NOT NULL DEFAULT 30,
          motivo TEXT NOT NULL DEFAULT '',
          estado TEXT NOT NULL DEFAULT 'programada',  -- programada | confirmada | en_sala | atendida | cancelada | no_asistio
          notas TEXT NOT NULL DEFAULT '',
          consulta_id INTEGER REFERENCES consultas(id) ON DELETE SET NULL,
          usuario TEXT NOT NULL DEFAULT '',
          creado TEXT NOT NULL DEFAULT (datetime('now','localtime'))
        );
        CREATE INDEX citas_fecha ON citas (fecha, hora);
        CREATE INDEX citas_paciente ON citas (paciente_id);
        CREATE TABLE recetas (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          folio INTEGER NOT NULL UNIQUE,
          paciente_id INTEGER NOT NULL REFERENCES pacientes(id) ON DELETE CASCADE,
          consulta_id INTEGER REFERENCES consultas(id) ON DELETE SET NULL,
          fecha TEXT NOT NULL DEFAULT (datetime('now','localtime')),
          medico TEXT NOT NULL,
          diagnostico TEXT NOT NULL DEFAULT '',
          indicaciones TEXT NOT NULL DEFAULT ''
        );
        CREATE INDEX recetas_paciente ON recetas (paciente_id, fecha);
        CREATE TABLE receta_items (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          receta_id INTEGER NOT NULL REFERENCES recetas(id) ON DELETE CASCADE,
          medicamento TEXT NOT NULL,
          presentacion TEXT NOT NULL DEFAULT '',
          dosis TEXT NOT NULL DEFAULT '',
          via TEXT NOT NULL DEFAULT '',
          frecuencia TEXT NOT NULL DEFAULT '',
          duracion TEXT NOT NULL DEFAULT '',
          cantidad TEXT NOT NULL DEFAULT '',
          indicaciones TEXT NOT NULL DEFAULT ''
        );
        CREATE INDEX receta_items_receta ON receta_items (receta_id);
        CREATE TABLE documentos (
          id INTEGER PRIMARY KEY AUTOINCREMENT,
          paciente_id INTEGER NOT NULL REFERENCES pacientes(id) ON DELETE CASCADE,
          consulta_id INTEGER REFERENCES consultas(id) ON DELETE SET NULL,
          nombre TEXT NOT NULL,
          tipo TEXT NOT NULL,
          categoria TEXT NOT NULL DEFAULT 'otro',   -- laboratorio | imagen | estudio | consentimiento | receta_externa | otro
          bytes INTEGER NOT NULL,
          datos BLOB NOT NULL,
          nota TEXT NOT NULL DEFAULT '',
          fecha TEXT NOT NULL DEFAULT (datetime('now','localtime')),
          usuario TEXT NOT NULL
        );
        CREATE INDEX documentos_paciente ON documentos (paciente_id, fecha);
        """,
    ];
}
