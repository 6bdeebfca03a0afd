// Stand-in for the maker's Dravonix.Escritorio framework, which cannot be had: app description, session, hashing, arguments.
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Dravonix.Escritorio;

/// <summary>
/// What the program is: name, version, icon, the roles a user may have, and its data folder.
/// </summary>
public class AppEscritorio
{
    public string Id { get; set; } = "";
    public string Nombre { get; set; } = "";
    public string Version { get; set; } = "";
    public Icon Icono { get; set; }
    public string[] Roles { get; set; } = [];

    /// <summary>LocalApplicationData/Id, created when missing.</summary>
    public string CarpetaDatos => Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Id)).FullName;
}

/// <summary>
/// The signed-in user; empty until Usuarios fills it.
/// </summary>
public class Sesion
{
    public long Id { get; set; }
    public string Nombre { get; set; } = "";
    public string Rol { get; set; } = "";
}

public static class Seguridad
{
    /// <summary>SHA-256 of the UTF-8 text, as lower-case hex.</summary>
    public static string Hash(string texto) =>
        string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(texto)).Select(b => b.ToString("x2")));
}

public static class Args
{
    /// <summary>True where a holds the property nombre as true.</summary>
    public static bool Bool(JsonElement a, string nombre) =>
        a.TryGetProperty(nombre, out var v) && v.ValueKind == JsonValueKind.True;
}
