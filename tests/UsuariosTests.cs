/*
 * Builds throwaway databases through Clinica and tests setup, migrations, sign-in, the admin
 * commands and Arranque's command list. Clinica connects Usuarios so that its setup callback loads
 * the sample data only when the setup input carries ejemplo set to true. Vacia leaves no user,
 * while Nueva also runs setup as "Admin" with NIP "1234".
 */
using System.Data;
using Dravonix.Escritorio;

namespace NorroRa.Tests;

/// <summary>A new data file, joined to Usuarios as Program joins them.</summary>
static class Clinica
{
    public static (BaseDatos db, Sesion sesion, Usuarios u) Vacia()
    {
        // A new temporary file on each call, so callers never share data.
        var db = new BaseDatos(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"), Esquema.Migraciones);
        var sesion = new Sesion();
        // Llenar fills sesion before alIniciar runs, so sample rows carry the first user's name.
        return (db, sesion, new Usuarios(db, sesion, (c, i) => { if (Args.Bool(i, "ejemplo")) Ejemplo.Cargar(c, sesion.Nombre); }) { Roles = ["admin", "medico", "recepcion"] });
    }

    public static (BaseDatos db, Sesion sesion, Usuarios u) Nueva(bool ejemplo = true)
    {
        var x = Vacia();
        x.u.Configurar("Admin", "1234", ejemplo);
        return x;
    }

    /// <summary>
    /// Returns the first column of the first row; a query with no rows throws.
    /// </summary>
    public static object Uno(this BaseDatos db, string sql, params object[] v) => db.Consulta(sql, v).Rows[0][0];
}

public class UsuariosTests
{
    [Fact]
    public void ConfiguracionConEjemploCargaTodoBajoElPrimerUsuario()
    {
        var (db, sesion, _) = Clinica.Nueva();
        Assert.Equal("Admin admin", sesion.Nombre + " " + sesion.Rol);
        // usuarios 2 is the admin plus the sample recepcion user. bitacora 1 is the single
        // 'configuracion' entry.
        foreach (var (tabla, n) in new[] { ("pacientes", 12L), ("citas", 16L), ("consultas", 5L), ("recetas", 5L), ("documentos", 1L), ("usuarios", 2L), ("bitacora", 1L) })
            Assert.Equal(n, db.Uno($"SELECT COUNT(*) FROM {tabla}"));
        Assert.Equal(5L, db.Uno("SELECT COUNT(*) FROM citas WHERE fecha = date('now','localtime')"));
        Assert.Equal("1,2,3,4,5", db.Uno("SELECT group_concat(folio) FROM recetas"));
        Assert.Equal("Admin", db.Uno("SELECT group_concat(DISTINCT medico) FROM consultas"));
    }

    [Fact]
    public void ConfiguracionSinEjemploYSinNombreONip()
    {
        var (db, _, u) = Clinica.Vacia();
        // Setup is refused for a blank name or an empty NIP before any row is written.
        Assert.Throws<ArgumentException>(() => u.Configurar(" ", "1234", true));
        Assert.Throws<ArgumentException>(() => u.Configurar("Admin", "", true));
        u.Configurar("Admin", "1234", false);
        Assert.Equal(0L, db.Uno("SELECT COUNT(*) FROM pacientes"));
        // Once a user exists, setup is refused.
        Assert.Throws<InvalidOperationException>(() => u.Configurar("Otro", "1", false));
    }

    [Fact]
    public void AbrirDeNuevoAplicaSoloLasMigracionesNuevas()
    {
        var ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        new BaseDatos(ruta, Esquema.Migraciones);
        // Reopening finds user_version already equal to the migration count and applies nothing.
        new BaseDatos(ruta, Esquema.Migraciones);
        var db = new BaseDatos(ruta, [.. Esquema.Migraciones, "CREATE TABLE extra (x)"]);
        // Only the appended migration runs, taking user_version from 1 to 2.
        Assert.Equal(2L, db.Uno("PRAGMA user_version"));
    }

    [Fact]
    public void EntradaConNipCorrectoIncorrectoYUsuarioDesactivado()
    {
        var (db, sesion, u) = Clinica.Nueva();
        // A wrong NIP matches no row, so sign-in fails.
        Assert.Throws<UnauthorizedAccessException>(() => u.Entrar("Recepción", "1111"));
        u.Entrar("Recepción", "0000");
        Assert.Equal("recepcion", sesion.Rol);
        Assert.Equal("Recepción", db.Uno("SELECT usuario FROM bitacora WHERE accion = 'entrada'"));
        // Admin() refuses any role other than admin.
        Assert.Throws<UnauthorizedAccessException>(() => u.Lista());
        u.Entrar("Admin", "1234");
        u.Desactivar((long)db.Uno("SELECT id FROM usuarios WHERE nombre = 'Recepción'"));
        // A deactivated user can no longer sign in, even with the right NIP.
        Assert.Throws<UnauthorizedAccessException>(() => u.Entrar("Recepción", "0000"));
    }

    [Fact]
    public void ElAdminAgregaConRolesDeLaAppYCambiaNip()
    {
        var (_, sesion, u) = Clinica.Nueva(false);
        // "jefe" is not among the roles handed to Usuarios.
        Assert.Throws<ArgumentException>(() => u.Agregar("Otro", "jefe", "1"));
        var id = u.Agregar("Dra. Ruiz", "medico", "1");
        u.CambiarNip(id, "2");
        // Without sample data, the list holds only the admin and the new doctor.
        Assert.Equal(2, u.Lista().Rows.Count);
        u.Entrar("Dra. Ruiz", "2");
        Assert.Equal("medico", sesion.Rol);
        Assert.Throws<UnauthorizedAccessException>(() => u.Agregar("Otro", "medico", "1"));
    }

    [Fact]
    public void LosComandosConviertenRegistranYBorranSoloLaTablaNombrada()
    {
        var (db, sesion, u) = Clinica.Nueva();
        // Lists the public methods of Usuarios and ApiClinica, then Borrar for receta_items only.
        var comandos = Arranque.Comandos(db, [u, new ApiClinica(db, sesion)], ["receta_items"]);
        // The internal Usuarios methods are not listed. Table commands follow the module commands.
        Assert.Equal(["Usuarios.Lista", "receta_items.Borrar"], comandos.Select(k => k.Nombre).Where(n => n.EndsWith("Lista") || n.EndsWith("Borrar")));
        object Correr(string nombre, params string[] textos) => Arranque.Correr(db, u, comandos.Single(k => k.Nombre == nombre), textos);
        Assert.Equal(5, ((DataTable)Correr("ApiClinica.Agenda", "")).Rows.Count);
        Correr("receta_items.Borrar", "1");
        // The sample data holds seven receta_items, so deleting id 1 leaves six.
        Assert.Equal(6L, db.Uno("SELECT COUNT(*) FROM receta_items"));
        // Empty texts become 0 for long (cita 0, meaning no appointment) and null for the nullable
        // vitals. "61.5" parses in the invariant culture.
        var consulta = Correr("ApiClinica.NuevaConsulta", "1", "", "Tos", "", "", "", "", "", "61.5", "", "", "", "", "", "", "", "");
        Assert.Equal(61.5, db.Uno("SELECT peso FROM consultas WHERE id = $1 AND cita_id IS NULL AND talla IS NULL", consulta));
        Assert.Throws<ArgumentException>(() => Correr("ApiClinica.EstadoCita", "1", "perdida"));
        // Registrar runs before Invoke, so even a refused call is logged, with its converted
        // arguments as JSON.
        Assert.Equal("[1,\"perdida\"]", db.Uno("SELECT detalle FROM bitacora WHERE usuario = 'Admin' AND accion = 'ApiClinica.EstadoCita'"));
        // Four entries are logged: Agenda, Borrar, NuevaConsulta and EstadoCita. 'configuracion'
        // has no dot and is not counted.
        Assert.Equal(4L, db.Uno("SELECT COUNT(*) FROM bitacora WHERE accion LIKE '%.%'"));
    }
}
