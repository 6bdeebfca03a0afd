// Stand-in for the maker's Dravonix.Escritorio framework, which cannot be had: users, setup, sign-in and the bitacora.
using System.Data;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace Dravonix.Escritorio;

/// <summary>
/// Users with a NIP and a role. Setup and sign-in fill the Sesion; the public methods are the
/// admin's commands.
/// </summary>
public class Usuarios(BaseDatos db, Sesion sesion, Action<SqliteConnection, JsonElement> alIniciar)
{
    /// <summary>The roles a new user may have; Arranque hands over AppEscritorio.Roles.</summary>
    internal string[] Roles = [];

    internal bool HayUsuarios => db.Consulta("SELECT 1 FROM usuarios LIMIT 1").Rows.Count > 0;

    /// <summary>
    /// Makes the first user an admin, then runs alIniciar with the setup's input on the same
    /// connection and in the same transaction.
    /// </summary>
    internal void Configurar(string nombre, string nip, bool ejemplo)
    {
        Obligatorios(nombre, nip);
        if (HayUsuarios) throw new InvalidOperationException("Ya hay usuarios.");
        using var c = db.Abrir();
        using var t = c.BeginTransaction();
        Llenar(BaseDatos.Insertar(c, "INSERT INTO usuarios (nombre, rol, nip) VALUES ($1,'admin',$2)", nombre, Seguridad.Hash(nip)), nombre, "admin");
        Registrar(c, "configuracion", "");
        alIniciar(c, JsonSerializer.SerializeToElement(new { nombre, nip, ejemplo }));
        t.Commit();
    }

    /// <summary>Signs in an active user whose NIP matches.</summary>
    internal void Entrar(string nombre, string nip)
    {
        var r = db.Consulta("SELECT id, rol FROM usuarios WHERE nombre = $1 AND nip = $2 AND activo = 1", nombre, Seguridad.Hash(nip));
        if (r.Rows.Count == 0) throw new UnauthorizedAccessException("Usuario o NIP incorrecto.");
        Llenar((long)r.Rows[0][0], nombre, (string)r.Rows[0][1]);
        using var c = db.Abrir();
        Registrar(c, "entrada", "");
    }

    internal void Registrar(SqliteConnection c, string accion, string detalle) =>
        BaseDatos.Ejecutar(c, "INSERT INTO bitacora (usuario, accion, detalle) VALUES ($1,$2,$3)", sesion.Nombre, accion, detalle);

    public DataTable Lista()
    {
        Admin();
        return db.Consulta("SELECT id AS usuario, nombre, rol, activo, creado FROM usuarios ORDER BY nombre");
    }

    public long Agregar(string nombre, string rol, string nip)
    {
        Admin();
        Obligatorios(nombre, nip);
        if (!Roles.Contains(rol)) throw new ArgumentException("Rol no válido: " + rol);
        using var c = db.Abrir();
        return BaseDatos.Insertar(c, "INSERT INTO usuarios (nombre, rol, nip) VALUES ($1,$2,$3)", nombre, rol, Seguridad.Hash(nip));
    }

    public void CambiarNip(long usuario, string nip)
    {
        Admin();
        Obligatorios("-", nip);
        using var c = db.Abrir();
        BaseDatos.Ejecutar(c, "UPDATE usuarios SET nip = $1 WHERE id = $2", Seguridad.Hash(nip), usuario);
    }

    public void Desactivar(long usuario)
    {
        Admin();
        using var c = db.Abrir();
        BaseDatos.Ejecutar(c, "UPDATE usuarios SET activo = 0 WHERE id = $1", usuario);
    }

    void Llenar(long id, string nombre, string rol) => (sesion.Id, sesion.Nombre, sesion.Rol) = (id, nombre, rol);

    void Admin()
    {
        if (sesion.Rol != "admin") throw new UnauthorizedAccessException("Solo el administrador.");
    }

    static void Obligatorios(string nombre, string nip)
    {
        if (string.IsNullOrWhiteSpace(nombre) || string.IsNullOrEmpty(nip)) throw new ArgumentException("Nombre y NIP son obligatorios.");
    }
}
