/*
 * Holds a fixed list of medication presets, one tuple per drug, with the six text fields that a
 * prescription line needs. Nothing in this class looks anything up, so callers read the array
 * directly and get entries in the order written here.
 */
namespace NorroRa;

/// <summary>
/// Catálogo de medicamentos para las recetas: nombre, presentación, dosis sugerida, vía, frecuencia y duración.
/// </summary>
internal static class Catalogo
{
    /// <summary>
    /// Each tuple's six fields line up with the medicamento, presentacion, dosis, via, frecuencia
    /// and duracion columns of receta_items. Every field is free text: duracion may be a span such
    /// as "7 días" or the word "Continuo", so code that needs a number cannot parse it blindly.
    /// Readonly fixes only the array reference, and its entries can still be replaced at run time.
    /// Ejemplo does not read this list, so its prescriptions are separate literals, such as an
    /// amoxicillin suspension that does not appear here.
    /// </summary>
    public static readonly (string nombre, string presentacion, string dosis, string via, string frecuencia, string duracion)[] Medicamentos =
    {
        ("Paracetamol", "Tabletas 500 mg", "1 tableta", "Oral", "Cada 8 horas", "3 días"),
        ("Ibuprofeno", "Tabletas 400 mg", "1 tableta", "Oral", "Cada 8 horas", "5 días"),
        ("Naproxeno", "Tabletas 250 mg", "1 tableta", "Oral", "Cada 12 horas", "5 días"),
        ("Amoxicilina", "Cápsulas 500 mg", "1 cápsula", "Oral", "Cada 8 horas", "7 días"),
        ("Amoxicilina con ácido clavulánico", "Tabletas 875/125 mg", "1 tableta", "Oral", "Cada 12 horas", "7 días"),
        ("Azitromicina", "Tabletas 500 mg", "1 tableta", "Oral", "Cada 24 horas", "3 días"),
        ("Ciprofloxacino", "Tabletas 500 mg", "1 tableta", "Oral", "Cada 12 horas", "7 días"),
        ("Nitrofurantoína", "Cápsulas 100 mg", "1 cápsula", "Oral", "Cada 6 horas", "7 días"),
        ("Omeprazol", "Cápsulas 20 mg", "1 cápsula", "Oral", "Cada 24 horas en ayunas", "14 días"),
        ("Loratadina", "Tabletas 10 mg", "1 tableta", "Oral", "Cada 24 horas", "7 días"),
        ("Cetirizina", "Tabletas 10 mg", "1 tableta", "Oral", "Cada 24 horas", "7 días"),
        ("Salbutamol", "Inhalador 100 mcg/dosis", "2 disparos", "Inhalada", "Cada 6 horas si hay falta de aire", "7 días"),
        ("Metformina", "Tabletas 850 mg", "1 tableta", "Oral", "Cada 12 horas con alimentos", "Continuo"),
        ("Losartán", "Tabletas 50 mg", "1 tableta", "Oral", "Cada 24 horas", "Continuo"),
        ("Enalapril", "Tabletas 10 mg", "1 tableta", "Oral", "Cada 12 horas", "Continuo"),
        ("Amlodipino", "Tabletas 5 mg", "1 tableta", "Oral", "Cada 24 horas", "Continuo"),
        ("Atorvastatina", "Tabletas 20 mg", "1 tableta", "Oral", "Cada 24 horas por la noche", "Continuo"),
        ("Butilhioscina", "Tabletas 10 mg", "1 tableta", "Oral", "Cada 8 horas si hay dolor", "3 días"),
        ("Metoclopramida", "Tabletas 10 mg", "1 tableta", "Oral", "Cada 8 horas antes de los alimentos", "3 días"),
        ("Loperamida", "Tabletas 2 mg", "1 tableta", "Oral", "Después de cada evacuación líquida (máx. 4 al día)", "2 días"),
        ("Suero oral", "Sobre para 1 litro", "1 litro", "Oral", "A libre demanda", "2 días"),
        ("Ambroxol", "Jarabe 30 mg/5 ml", "5 ml", "Oral", "Cada 8 horas", "5 días"),
        ("Dextrometorfano", "Jarabe 15 mg/5 ml", "10 ml", "Oral", "Cada 8 horas", "5 días"),
        ("Clotrimazol", "Crema 1%", "Aplicación delgada", "Tópica", "Cada 12 horas", "14 días"),
        ("Ácido fólico", "Tabletas 5 mg", "1 tableta", "Oral", "Cada 24 horas", "3 meses"),
        ("Sulfato ferroso", "Tabletas 200 mg", "1 tableta", "Oral", "Cada 24 horas", "3 meses"),
    };
}
