// Stand-in for the maker's Dravonix.Escritorio framework, which cannot be had: the SQLite file and its migrations.
using System.Data;
using Microsoft.Data.Sqlite;

namespace Dravonix.Escritorio;

/// <summary>
/// One SQLite file. Values bind to $1, $2, … in order; null binds as NULL.
/// </summary>
public class BaseDatos
{
    readonly string cadena;

    /// <summary>
    /// Applies, in order and each in its own transaction, the migrations past the count kept in
    /// PRAGMA user_version.
    /// </summary>
    public BaseDatos(string ruta, string[] migraciones)
    {
        cadena = new SqliteConnectionStringBuilder { DataSource = ruta, ForeignKeys = true }.ToString();
        using var c = Abrir();
        for (var v = Convert.ToInt32(Comando(c, "PRAGMA user_version", []).ExecuteScalar()); v < migraciones.Length; v++)
        {
            using var t = c.BeginTransaction();
            Ejecutar(c, migraciones[v] + $";\nPRAGMA user_version = {v + 1}");
            t.Commit();
        }
    }

    public SqliteConnection Abrir()
    {
        var c = new SqliteConnection(cadena);
        c.Open();
        return c;
    }

    /// <summary>Runs a query on its own connection and returns its rows.</summary>
    public DataTable Consulta(string sql, params object[] valores)
    {
        using var c = Abrir();
        using var r = Comando(c, sql, valores).ExecuteReader();
        var t = new DataTable();
        for (var i = 0; i < r.FieldCount; i++) t.Columns.Add(r.GetName(i), typeof(object));
        while (r.Read())
        {
            var fila = new object[r.FieldCount];
            r.GetValues(fila);
            t.Rows.Add(fila);
        }
        return t;
    }

    /// <summary>Runs an INSERT and returns the new row's id.</summary>
    public static long Insertar(SqliteConnection c, string sql, params object[] valores) =>
        (long)Comando(c, sql + ";\nSELECT last_insert_rowid()", valores).ExecuteScalar();

    public static void Ejecutar(SqliteConnection c, string sql, params object[] valores) =>
        Comando(c, sql, valores).ExecuteNonQuery();

    static SqliteCommand Comando(SqliteConnection c, string sql, object[] valores)
    {
        var k = c.CreateCommand();
        k.CommandText = sql;
        for (var i = 0; i < valores.Length; i++) k.Parameters.AddWithValue("$" + (i + 1), valores[i] ?? DBNull.Value);
        return k;
    }
}
