/*
 * Starts the desktop app by describing the program, then hands Arranque.Correr a database factory
 * built on Esquema.Migraciones and the services to create for each session.
 */
using System.IO;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Dravonix.Escritorio;

namespace NorroRa;

internal static class Program
{
    [STAThread]
    static void Main()
    {
        // Split('+')[0] drops any build suffix, so "1.4.0+abc" becomes "1.4.0".
        var app = new AppEscritorio
        {
            Id = "NorroRa",
            Nombre = "Dravonix Clínica",
            Version = System.Windows.Forms.Application.ProductVersion.Split('+')[0],
            Icono = new System.Drawing.Icon(Path.Combine(AppContext.BaseDirectory, "norrora.ico")),
            Roles = new[] { "admin", "medico", "recepcion" },
        };
        // Sample data loads only when Args.Bool finds "ejemplo" in i, with sesion.Nombre as the
        // doctor.
        Arranque.Correr(app, () => new BaseDatos(Path.Combine(app.CarpetaDatos, "norrora.db"), Esquema.Migraciones),
            (db, sesion, _) => new object[]
            {
                new Usuarios(db, sesion, (c, i) => { if (Args.Bool(i, "ejemplo")) Ejemplo.Cargar(c, sesion.Nombre); }),
                new ApiClinica(db, sesion),
            },
            "receta_items");
    }
}
