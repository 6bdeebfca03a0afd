// Stand-in for the maker's Dravonix.Escritorio framework, which cannot be had: start, setup or sign-in dialog, main window.
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Windows.Forms;

namespace Dravonix.Escritorio;

/// <summary>
/// Starts the program: the database, the modules, setup or sign-in, then the main window whose
/// commands are the modules' public methods and a row deletion for each table that is named.
/// </summary>
public static class Arranque
{
    public static void Correr(AppEscritorio app, Func<BaseDatos> crearBd, Func<BaseDatos, Sesion, AppEscritorio, object[]> crearModulos, params string[] tablas)
    {
        Application.EnableVisualStyles();
        var db = crearBd();
        var sesion = new Sesion();
        var modulos = crearModulos(db, sesion, app);
        var usuarios = modulos.OfType<Usuarios>().First();
        usuarios.Roles = app.Roles;
        if (Entrada(app, db, usuarios) == DialogResult.OK)
            Application.Run(Principal(app, db, sesion, usuarios, Comandos(db, modulos, tablas)));
    }

    /// <summary>Each module's own public methods, named Module.Method, then Table.Borrar for each table.</summary>
    internal static List<(string Nombre, object Modulo, MethodInfo Metodo)> Comandos(BaseDatos db, object[] modulos, string[] tablas) =>
        [.. modulos.Concat(tablas.Select(t => new Tabla(db, t))).SelectMany(m =>
            m.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(x => !x.IsSpecialName)
                .Select(x => ((m is Tabla t ? t.Nombre : m.GetType().Name) + "." + x.Name, m, x)))];

    /// <summary>
    /// Converts the texts to the parameters' types (empty is null or 0), records the command in the
    /// bitacora and runs it.
    /// </summary>
    internal static object Correr(BaseDatos db, Usuarios u, (string Nombre, object Modulo, MethodInfo Metodo) k, string[] textos)
    {
        var args = k.Metodo.GetParameters().Select((p, i) => Convertir(textos[i], p.ParameterType)).ToArray();
        using (var c = db.Abrir()) u.Registrar(c, k.Nombre, JsonSerializer.Serialize(args));
        try { return k.Metodo.Invoke(k.Modulo, args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
    }

    static object Convertir(string texto, Type tipo)
    {
        var t = Nullable.GetUnderlyingType(tipo);
        if (tipo == typeof(string)) return texto;
        if (texto == "") return t == null ? Activator.CreateInstance(tipo) : null;
        return Convert.ChangeType(texto, t ?? tipo, CultureInfo.InvariantCulture);
    }

    /// <summary>The setup dialog while no user exists, else the sign-in dialog; a refusal keeps it open.</summary>
    static DialogResult Entrada(AppEscritorio app, BaseDatos db, Usuarios u)
    {
        var nuevo = !u.HayUsuarios;
        var nombre = nuevo ? new TextBox() : (Control)new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        if (nombre is ComboBox lista)
        {
            lista.Items.AddRange(db.Consulta("SELECT nombre FROM usuarios WHERE activo = 1 ORDER BY nombre").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            if (lista.Items.Count > 0) lista.SelectedIndex = 0;
        }
        var nip = new TextBox { UseSystemPasswordChar = true };
        nombre.Width = nip.Width = 240;
        var ejemplo = new CheckBox { Text = "Cargar datos de ejemplo", AutoSize = true, Visible = nuevo };
        var ok = new Button { Text = nuevo ? "Crear" : "Entrar" };
        var p = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Fill, Padding = new Padding(10) };
        p.Controls.AddRange([new Label { Text = "Nombre" }, nombre, new Label { Text = "NIP" }, nip, ejemplo, ok]);
        var f = new Form { Text = app.Nombre + (nuevo ? " — primer usuario" : ""), Icon = app.Icono, ClientSize = new Size(280, 210), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, StartPosition = FormStartPosition.CenterScreen, AcceptButton = ok };
        f.Controls.Add(p);
        ok.Click += (_, _) =>
        {
            try
            {
                if (nuevo) u.Configurar(nombre.Text, nip.Text, ejemplo.Checked);
                else u.Entrar(nombre.Text, nip.Text);
                f.DialogResult = DialogResult.OK;
            }
            catch (Exception ex) { MessageBox.Show(f, ex.Message, app.Nombre); }
        };
        return f.ShowDialog();
    }

    /// <summary>
    /// Commands on the left; the chosen one shows a box per parameter, filled from the grid's
    /// current row where a column bears the parameter's name.
    /// </summary>
    static Form Principal(AppEscritorio app, BaseDatos db, Sesion sesion, Usuarios u, List<(string Nombre, object Modulo, MethodInfo Metodo)> comandos)
    {
        var f = new Form { Text = $"{app.Nombre} {app.Version} — {sesion.Nombre} ({sesion.Rol})", Icon = app.Icono, Size = new Size(1100, 700), StartPosition = FormStartPosition.CenterScreen };
        var lista = new ListBox { Dock = DockStyle.Left, Width = 230, IntegralHeight = false };
        lista.Items.AddRange(comandos.Select(k => (object)k.Nombre).ToArray());
        var campos = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
        var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        var estado = new Label { Dock = DockStyle.Bottom, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
        f.Controls.AddRange([grid, campos, estado, lista]);
        lista.SelectedIndexChanged += (_, _) =>
        {
            var k = comandos[lista.SelectedIndex];
            var fila = (grid.CurrentRow?.DataBoundItem as DataRowView)?.Row;
            var cajas = new List<TextBox>();
            campos.Controls.Clear();
            foreach (var p in k.Metodo.GetParameters())
            {
                cajas.Add(new TextBox { Width = 140, Text = fila?.Table.Columns.Contains(p.Name) == true ? Convert.ToString(fila[p.Name], CultureInfo.InvariantCulture) : "" });
                campos.Controls.AddRange([new Label { Text = p.Name, AutoSize = true, Margin = new Padding(3, 6, 0, 0) }, cajas[^1]]);
            }
            var correr = new Button { Text = "Ejecutar", AutoSize = true };
            correr.Click += (_, _) =>
            {
                try
                {
                    var r = Correr(db, u, k, cajas.Select(c => c.Text).ToArray());
                    if (r is DataTable t)
                    {
                        grid.DataSource = t;
                        grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
                    }
                    estado.Text = k.Nombre + ": " + (r is DataTable d ? d.Rows.Count + " filas" : r ?? "hecho");
                }
                catch (Exception ex) { MessageBox.Show(f, ex.Message, k.Nombre, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            };
            campos.Controls.Add(correr);
            f.AcceptButton = correr;
        };
        return f;
    }

    /// <summary>Deletes a row by id from one table that the program names.</summary>
    internal class Tabla(BaseDatos db, string nombre)
    {
        internal string Nombre => nombre;

        public void Borrar(long id)
        {
            using var c = db.Abrir();
            BaseDatos.Ejecutar(c, $"DELETE FROM {nombre} WHERE id = $1", id);
        }
    }
}
