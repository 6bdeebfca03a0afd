/*
 * Exposes the clinic's commands (agenda, patients, visits, prescriptions and stored documents)
 * over a BaseDatos. Each method opens its own connection, binds values to $1, $2… in order, and
 * returns either a DataTable of rows or the new row's id from Insertar. The shared Sesion stamps
 * the signed-in user's name into the rows it writes. Its role is also checked by Medico before any
 * consultas or recetas access. Dates and times are checked as text by Formato, and name searches
 * filter rows in memory through Contiene. NuevaConsulta is the only method that opens an explicit
 * transaction.
 */
using System.Data;
using System.Globalization;
using Dravonix.Escritorio;

namespace NorroRa;

/// <summary>
/// Comandos del consultorio: agenda, pacientes, consultas, recetas y documentos.
/// </summary>
internal class ApiClinica(BaseDatos db, Sesion sesion)
{
    /// <summary>
    /// The allowed appointment states, matched exactly and case-sensitively by EstadoCita.
    /// NuevaConsulta writes 'atendida' itself without going through this check.
    /// </summary>
    static readonly string[] Estados = { "programada", "confirmada", "en_sala", "atendida", "cancelada", "no_asistio" };

    /// <summary>
    /// The editable columns of pacientes, in the order of GuardarPaciente's parameters after paciente.
    /// </summary>
    static readonly string[] Campos = "nombre apellidos nacimiento sexo telefono correo direccion curp ocupacion contacto_emergencia tipo_sangre alergias heredofamiliares patologicos no_patologicos gineco medicamentos notas".Split(' ');

    /// <summary>The day's appointments by hora; an empty fecha is today.</summary>
    public DataTable Agenda(string fecha) => db.Consulta(
        "SELECT c.id AS cita, c.hora, c.paciente_id AS paciente, p.nombre || ' ' || p.apellidos AS nombre, c.motivo, c.estado, c.consulta_id AS consulta " +
        "FROM citas c JOIN pacientes p ON p.id = c.paciente_id WHERE c.fecha = $1 ORDER BY c.hora",
        string.IsNullOrEmpty(fecha) ? DateTime.Today.ToString("yyyy-MM-dd") : fecha);

    /// <summary>
    /// Both texts are validated before a connection opens, so a time like "9" or a date like
    /// "05/01/2027" throws ArgumentException and nothing is inserted. estado and consulta_id are
    /// not supplied here.
    /// </summary>
    public long NuevaCita(long paciente, string fecha, string hora, string motivo)
    {
        Formato(fecha, "yyyy-MM-dd");
        Formato(hora, "HH:mm");
        using var c = db.Abrir();
        return BaseDatos.Insertar(c, "INSERT INTO citas (paciente_id, fecha, hora, motivo, usuario) VALUES ($1,$2,$3,$4,$5)", paciente, fecha, hora, motivo, sesion.Nombre);
    }

    public void EstadoCita(long cita, string estado)
    {
        // The cita id is not checked; an unknown id makes the UPDATE touch zero rows without an
        // error.
        if (!Estados.Contains(estado)) throw new ArgumentException("Estado no válido: " + estado);
        using var c = db.Abrir();
        BaseDatos.Ejecutar(c, "UPDATE citas SET estado = $1 WHERE id = $2", estado, cita);
    }

    /// <summary>Active patients whose full name contains buscar, in any case.</summary>
    public DataTable Pacientes(string buscar)
    {
        // Loads every active patient ordered by name and surname. SQLite's NOCASE folds only ASCII
        // letters, so accented capitals sort by their code.
        var t = db.Consulta("SELECT id AS paciente, nombre, apellidos, nacimiento, sexo, telefono, alergias FROM pacientes WHERE activo = 1 ORDER BY nombre COLLATE NOCASE, apellidos COLLATE NOCASE");
        // t.Select() returns an array snapshot, which lets rows be removed from t while looping.
        // Matching runs on "nombre apellidos", so one search can span both fields. An empty buscar
        // keeps every row, because IndexOf("") is 0.
        foreach (var r in t.Select().Where(r => !Contiene(r["nombre"] + " " + r["apellidos"], buscar))) t.Rows.Remove(r);
        return t;
    }

    /// <summary>
    /// Returns every column plus id aliased as paciente, so this row can fill a paciente parameter.
    /// Inactive patients are returned too.
    /// </summary>
    public DataTable Paciente(long paciente) => db.Consulta("SELECT id AS paciente, * FROM pacientes WHERE id = $1", paciente);

    /// <summary>Adds a patient when paciente is 0, else updates that record; returns its id.</summary>
    public long GuardarPaciente(long paciente, string nombre, string apellidos, string nacimiento, string sexo, string telefono, string correo, string direccion, string curp, string ocupacion,
        string contacto_emergencia, string tipo_sangre, string alergias, string heredofamiliares, string patologicos, string no_patologicos, string gineco, string medicamentos, string notas)
    {
        // Only nombre is required; every other field may be empty.
        if (string.IsNullOrWhiteSpace(nombre)) throw new ArgumentException("El nombre es obligatorio.");
        // paciente sits at index 0 and binds to $1, and the 18 fields bind to $2…$19 in Campos
        // order. For example, nombre (Campos[0]) is $2 and notas (Campos[17]) is $19.
        object[] v = [paciente, nombre, apellidos, nacimiento, sexo, telefono, correo, direccion, curp, ocupacion, contacto_emergencia, tipo_sangre, alergias, heredofamiliares, patologicos, no_patologicos, gineco, medicamentos, notas];
        using var c = db.Abrir();
        // An id of 0 means a new record. The INSERT never references $1, so its placeholders start
        // at $2.
        if (paciente == 0)
            return BaseDatos.Insertar(c, $"INSERT INTO pacientes ({string.Join(", ", Campos)}) VALUES ({string.Join(", ", Campos.Select((_, i) => "$" + (i + 2)))})", v);
        // The update also resets actualizado to local time. An unknown id changes nothing, yet
        // that id is still returned.
        BaseDatos.Ejecutar(c, $"UPDATE pacientes SET {string.Join(", ", Campos.Select((k, i) => $"{k} = ${i + 2}"))}, actualizado = datetime('now','localtime') WHERE id = $1", v);
        return paciente;
    }

    /// <summary>Takes a patient out of Pacientes; the record stays.</summary>
    public void BajaPaciente(long paciente)
    {
        // Soft delete: activo = 0 hides the patient from Pacientes, but Paciente(id) still returns
        // the row.
        using var c = db.Abrir();
        BaseDatos.Ejecutar(c, "UPDATE pacientes SET activo = 0 WHERE id = $1", paciente);
    }

    public DataTable Consultas(long paciente)
    {
        // The role check runs before the query, so recepcion is refused without reading anything.
        // Newest visits come first, and id DESC orders visits that share a fecha.
        Medico();
        return db.Consulta("SELECT id AS consulta, fecha, medico, motivo, diagnostico, plan, peso, talla, ta_sis, ta_dia, fc, fr, temp, sat, glucosa FROM consultas WHERE paciente_id = $1 ORDER BY fecha DESC, id DESC", paciente);
    }

    /// <summary>
    /// Records a visit; cita 0 is a visit without appointment, else that appointment becomes
    /// atendida and points at the consulta.
    /// </summary>
    public long NuevaConsulta(long paciente, long cita, string motivo, string padecimiento, string exploracion, string diagnostico, string plan, string notas,
        double? peso, double? talla, int? ta_sis, int? ta_dia, int? fc, int? fr, double? temp, int? sat, int? glucosa)
    {
        Medico();
        using var c = db.Abrir();
        // The consulta insert and the appointment update commit together. If either throws, t is
        // disposed without Commit and the insert is rolled back.
        using var t = c.BeginTransaction();
        var id = BaseDatos.Insertar(c, "INSERT INTO consultas (paciente_id, cita_id, medico, motivo, padecimiento, exploracion, diagnostico, plan, notas, peso, talla, ta_sis, ta_dia, fc, fr, temp, sat, glucosa) " +
            "VALUES ($1,$2,$3,$4,$5,$6,$7,$8,$9,$10,$11,$12,$13,$14,$15,$16,$17,$18)",
            paciente, cita == 0 ? null : cita, sesion.Nombre, motivo, padecimiento, exploracion, diagnostico, plan, notas, peso, talla, ta_sis, ta_dia, fc, fr, temp, sat, glucosa);
        // The new consulta's id binds to $1, which links the appointment to the visit and marks it
        // attended.
        if (cita != 0) BaseDatos.Ejecutar(c, "UPDATE citas SET estado = 'atendida', consulta_id = $1 WHERE id = $2", id, cita);
        t.Commit();
        return id;
    }

    public DataTable Recetas(long paciente)
    {
        Medico();
        return db.Consulta("SELECT id AS receta, folio, fecha, medico, diagnostico, indicaciones FROM recetas WHERE paciente_id = $1 ORDER BY fecha DESC, id DESC", paciente);
    }

    /// <summary>A prescription for a consulta with the next folio, its diagnostico and its plan as indicaciones.</summary>
    public long NuevaReceta(long consulta)
    {
        Medico();
        // Checked first so that a missing consulta raises ArgumentException instead of running an
        // INSERT…SELECT that would add no row.
        if (db.Consulta("SELECT id FROM consultas WHERE id = $1", consulta).Rows.Count == 0) throw new ArgumentException("No existe la consulta " + consulta);
        using var c = db.Abrir();
        // folio is the highest existing folio plus 1, or 1 when recetas is empty; with sample
        // folios 1–5 the next is 6. The patient, diagnostico and plan (saved as indicaciones) are
        // copied from the consulta, and $2 is the signed-in user as medico.
        return BaseDatos.Insertar(c, "INSERT INTO recetas (folio, paciente_id, consulta_id, medico, diagnostico, indicaciones) " +
            "SELECT (SELECT IFNULL(MAX(folio), 0) + 1 FROM recetas), paciente_id, id, $2, diagnostico, plan FROM consultas WHERE id = $1", consulta, sesion.Nombre);
    }

    /// <summary>Catalogue entries whose name contains buscar, in any case, as receta_items columns.</summary>
    public DataTable Medicamentos(string buscar)
    {
        var t = new DataTable();
        // The columns bear AgregarMedicamento's parameter names, so a selected row can fill those
        // boxes. All columns are typed string.
        foreach (var k in "medicamento presentacion dosis via frecuencia duracion".Split(' ')) t.Columns.Add(k);
        // An empty buscar returns the whole catalogue.
        foreach (var m in Catalogo.Medicamentos.Where(m => Contiene(m.nombre, buscar))) t.Rows.Add(m.nombre, m.presentacion, m.dosis, m.via, m.frecuencia, m.duracion);
        return t;
    }

    public long AgregarMedicamento(long receta, string medicamento, string presentacion, string dosis, string via, string frecuencia, string duracion, string cantidad, string indicaciones)
    {
        Medico();
        // The receta id is not checked here. cantidad and indicaciones are free text.
        if (string.IsNullOrWhiteSpace(medicamento)) throw new ArgumentException("El medicamento es obligatorio.");
        using var c = db.Abrir();
        return BaseDatos.Insertar(c, "INSERT INTO receta_items (receta_id, medicamento, presentacion, dosis, via, frecuencia, duracion, cantidad, indicaciones) VALUES ($1,$2,$3,$4,$5,$6,$7,$8,$9)",
            receta, medicamento, presentacion, dosis, via, frecuencia, duracion, cantidad, indicaciones);
    }

    public DataTable Receta(long receta)
    {
        Medico();
        // Ordered by id, which is the order the lines were added.
        return db.Consulta("SELECT id, medicamento, presentacion, dosis, via, frecuencia, duracion, cantidad, indicaciones FROM receta_items WHERE receta_id = $1 ORDER BY id", receta);
    }

    /// <summary>
    /// The datos column is left out, so listing does not load file contents. There is no role check
    /// here, unlike consultas and recetas.
    /// </summary>
    public DataTable Documentos(long paciente) =>
        db.Consulta("SELECT id AS documento, nombre, tipo, categoria, bytes, fecha, nota, usuario FROM documentos WHERE paciente_id = $1 ORDER BY fecha DESC, id DESC", paciente);

    /// <summary>Stores a file's bytes with its name, MIME type and length; an empty categoria is 'otro'.</summary>
    public long AgregarDocumento(long paciente, string archivo, string categoria, string nota)
    {
        // The whole file is read into memory. Its length becomes bytes, and the MIME type is
        // looked up from the file extension, so ".png" gives image/png.
        var datos = File.ReadAllBytes(archivo);
        using var c = db.Abrir();
        return BaseDatos.Insertar(c, "INSERT INTO documentos (paciente_id, nombre, tipo, categoria, bytes, datos, nota, usuario) VALUES ($1,$2,$3,$4,$5,$6,$7,$8)",
            paciente, Path.GetFileName(archivo), System.Web.MimeMapping.GetMimeMapping(archivo), string.IsNullOrEmpty(categoria) ? "otro" : categoria, datos.Length, datos, nota, sesion.Nombre);
    }

    /// <summary>Writes a document's stored bytes to archivo and returns its full path.</summary>
    public string GuardarDocumento(long documento, string archivo)
    {
        // An unknown id yields no row, so Rows[0] throws before any file is written. An existing
        // file at archivo is overwritten.
        File.WriteAllBytes(archivo, (byte[])db.Consulta("SELECT datos FROM documentos WHERE id = $1", documento).Rows[0][0]);
        // A relative archivo resolves against the current directory.
        return Path.GetFullPath(archivo);
    }

    void Medico()
    {
        // Only the role "recepcion" is refused; any other role passes, including an empty one.
        if (sesion.Rol == "recepcion") throw new UnauthorizedAccessException("Recepción no tiene acceso a consultas ni recetas.");
    }

    static void Formato(string valor, string formato)
    {
        // The text must match the format exactly in the invariant culture. "9" fails "HH:mm", and
        // "2027-02-30" fails because that day does not exist.
        if (!DateTime.TryParseExact(valor, formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) throw new ArgumentException($"'{valor}' no tiene el formato {formato}.");
    }

    /// <summary>
    /// Uses current-culture, case-insensitive matching, so "ángel" finds "Miguel Ángel".
    /// </summary>
    static bool Contiene(string texto, string buscar) => texto.IndexOf(buscar, StringComparison.CurrentCultureIgnoreCase) >= 0;
}
