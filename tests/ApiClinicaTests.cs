/*
 * Checks ApiClinica against a fresh database with the sample data loaded and "Admin" signed in as
 * admin, built by Clinica.Nueva. Expected values such as today's five appointments, twelve
 * patients, folio 6 and the two amoxicillin entries come from that sample data.
 */
using System.Data;
using Dravonix.Escritorio;

namespace NorroRa.Tests;

public class ApiClinicaTests
{
    readonly BaseDatos db;
    readonly Usuarios u;
    readonly ApiClinica api;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own temporary database
    /// file.
    /// </summary>
    public ApiClinicaTests()
    {
        (db, var sesion, u) = Clinica.Nueva();
        api = new ApiClinica(db, sesion);
    }

    [Fact]
    public void AgendaNuevaCitaYEstado()
    {
        // An empty fecha means today, and the sample data puts five appointments on today, listed
        // by hora.
        Assert.Equal(new[] { "09:00", "09:30", "10:30", "12:00", "16:00" }, api.Agenda("").Rows.Cast<DataRow>().Select(r => r["hora"]));
        // "9" fails the "HH:mm" check and "05/01/2027" fails "yyyy-MM-dd".
        Assert.Throws<ArgumentException>(() => api.NuevaCita(1, "2027-01-05", "9", ""));
        Assert.Throws<ArgumentException>(() => api.NuevaCita(1, "05/01/2027", "09:00", ""));
        var cita = api.NuevaCita(1, "2027-01-05", "09:00", "Control");
        api.EstadoCita(cita, "confirmada");
        Assert.Throws<ArgumentException>(() => api.EstadoCita(cita, "perdida"));
        // Single also proves that the sample data has nothing else on that date.
        var fila = api.Agenda("2027-01-05").Rows.Cast<DataRow>().Single();
        Assert.Equal(cita, fila["cita"]);
        Assert.Equal("confirmada", fila["estado"]);
    }

    [Fact]
    public void PacientesBuscarGuardarYBaja()
    {
        // The upper-case "MART" matches exactly one active patient, ignoring case.
        var ana = api.Pacientes("MART").Rows.Cast<DataRow>().Single();
        Assert.Equal("Ana Sofía", ana["nombre"]);
        Assert.Equal("Asma leve", api.Paciente((long)ana["paciente"]).Rows[0]["patologicos"]);
        Assert.Equal("Miguel Ángel", api.Pacientes("ángel").Rows.Cast<DataRow>().Single()["nombre"]);
        long Guardar(long paciente, string nombre, string telefono) => api.GuardarPaciente(paciente, nombre, "Prueba", "2000-01-01", "F", telefono, "", "", "", "", "", "", "", "", "", "", "", "", "");
        Assert.Throws<ArgumentException>(() => Guardar(0, " ", ""));
        var id = Guardar(0, "Lucía", "55 1");
        using (var c = db.Abrir()) BaseDatos.Ejecutar(c, "UPDATE pacientes SET actualizado = '2000' WHERE id = $1", id);
        Assert.Equal(id, Guardar(id, "Lucía", "55 2"));
        var fila = api.Paciente(id).Rows[0];
        Assert.Equal("55 2", fila["telefono"]);
        Assert.NotEqual("2000", fila["actualizado"]);
        api.BajaPaciente(id);
        Assert.Empty(api.Pacientes("Lucía").Rows);
        // The 12 sample patients plus Lucía make 13; after her baja, an empty search lists 12.
        Assert.Equal(12, api.Pacientes("").Rows.Count);
        Assert.Single(api.Paciente(id).Rows);
    }

    [Fact]
    public void ConsultaDesdeUnaCitaLaDejaAtendida()
    {
        // Row 1 is today's second appointment by hora.
        var cita = api.Agenda("").Rows[1];
        var paciente = (long)cita["paciente"];
        var id = api.NuevaConsulta(paciente, (long)cita["cita"], (string)cita["motivo"], "", "", "Control", "", "", 84, null, 130, 85, null, null, null, null, null);
        var consultas = api.Consultas(paciente).Rows;
        // This patient already had one sample consulta, so the new one makes two, and it comes
        // first.
        Assert.Equal(2, consultas.Count);
        Assert.Equal(id, consultas[0]["consulta"]);
        Assert.Equal("Admin", consultas[0]["medico"]);
        // SQLite integers come back as long, hence 130L.
        Assert.Equal(130L, consultas[0]["ta_sis"]);
        Assert.Equal("atendida", api.Agenda("").Rows[1]["estado"]);
        Assert.Equal(id, api.Agenda("").Rows[1]["consulta"]);
        // After signing in as recepcion, Medico refuses both visit and prescription commands.
        u.Entrar("Recepción", "0000");
        Assert.Throws<UnauthorizedAccessException>(() => api.NuevaConsulta(paciente, 0, "", "", "", "", "", "", null, null, null, null, null, null, null, null, null));
        Assert.Throws<UnauthorizedAccessException>(() => api.NuevaReceta(id));
    }

    [Fact]
    public void RecetaConFolioSiguienteYLineasDelCatalogo()
    {
        Assert.Throws<ArgumentException>(() => api.NuevaReceta(99));
        var receta = api.NuevaReceta(2);
        var r = api.Recetas(2).Rows[0];
        Assert.Equal(receta, r["receta"]);
        // The sample prescriptions hold folios 1 to 5.
        Assert.Equal(6L, r["folio"]);
        Assert.StartsWith("Diabetes tipo 2", (string)r["diagnostico"]);
        var amox = api.Medicamentos("AMOX");
        Assert.Equal(2, amox.Rows.Count);
        // Medicamentos' columns are typed string, so ItemArray casts straight to string.
        var m = amox.Rows[0].ItemArray.Cast<string>().ToArray();
        Assert.Throws<ArgumentException>(() => api.AgregarMedicamento(receta, " ", "", "", "", "", "", "", ""));
        api.AgregarMedicamento(receta, m[0], m[1], m[2], m[3], m[4], m[5], "21", "");
        Assert.Equal("Cápsulas 500 mg", api.Receta(receta).Rows.Cast<DataRow>().Single()["presentacion"]);
    }

    [Fact]
    public void DocumentosSeGuardanByteAByte()
    {
        // A unique temporary name whose extension decides the stored tipo.
        var archivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
        var bytes = new byte[] { 0x89, 0x50, 0, 255, 10 };
        File.WriteAllBytes(archivo, bytes);
        var id = api.AgregarDocumento(1, archivo, "", "");
        var d = api.Documentos(1).Rows[0];
        // The empty categoria becomes 'otro', and bytes is the file length, 5.
        Assert.Equal(new object[] { id, Path.GetFileName(archivo), "image/png", "otro", 5L }, new[] { "documento", "nombre", "tipo", "categoria", "bytes" }.Select(k => d[k]));
        Assert.Equal(bytes, File.ReadAllBytes(api.GuardarDocumento(id, archivo + ".copia")));
        var lab = (long)api.Documentos(2).Rows[0]["documento"];
        // Patient 2's sample document is text, written back to disk and read as a string.
        Assert.StartsWith("LABORATORIO CLÍNICO (EJEMPLO)\nPaciente: José Luis", File.ReadAllText(api.GuardarDocumento(lab, archivo + ".txt")));
    }
}
