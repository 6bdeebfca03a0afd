/*
 * Fills a clinic database with demonstration records in one pass: twelve patients, five past
 * consultations each with an attended appointment and a prescription, eleven upcoming
 * appointments, one lab document and a reception user. Patient rows go first because every later
 * insert refers to them through the ids that BaseDatos.Insertar returns, looked up by each
 * patient's position in Pacientes. All dates are computed from the current day, so the sample
 * looks recent whenever it is loaded.
 */
using System.Text;
using Microsoft.Data.Sqlite;
using Dravonix.Escritorio;

namespace NorroRa;

/// <summary>
/// Datos de ejemplo para clínica. Útil para ver el consultorio de inmediato y para presentaciones.
/// </summary>
internal static class Ejemplo
{
    /// <summary>
    /// Order matters: the pac fields in the consultation and appointment tables below are indexes
    /// into this array, where 0 is the first entry and 11 the last. Dates of birth are YYYY-MM-DD
    /// and sexo is F or M, matching the pacientes column comments, and empty strings are stored as
    /// they are.
    /// </summary>
    static readonly (string nombre, string apellidos, string nac, string sexo, string tel, string sangre, string alergias, (string padecimientos, string meds) antecedentes)[] Pacientes =
    {
        ("María Fernanda", "López García", "1988-03-14", "F", "55 2345 1122", "O+", "Penicilina", ("Migraña desde 2015", "")),
        ("José Luis", "Hernández Ruiz", "1962-11-02", "M", "55 8812 4410", "A+", "", ("Diabetes tipo 2 (2016), hipertensión (2018)", "Metformina 850 mg c/12 h, Losartán 50 mg c/24 h")),
        ("Ana Sofía", "Martínez Cruz", "2015-06-21", "F", "55 7765 0098", "O+", "", ("Asma leve", "Salbutamol inhalado PRN")),
        ("Roberto", "Sánchez Morales", "1975-09-30", "M", "55 4321 7788", "B+", "Sulfas", ("Dislipidemia", "Atorvastatina 20 mg")),
        ("Guadalupe", "Ramírez Torres", "1950-12-12", "F", "55 1098 3344", "A-", "", ("Hipertensión arterial, osteoartrosis de rodillas", "Amlodipino 5 mg")),
        ("Carlos Eduardo", "Pérez Díaz", "1996-01-25", "M", "55 6677 2211", "O+", "", ("", "")),
        ("Daniela", "Gómez Vargas", "1992-07-08", "F", "55 3355 6600", "AB+", "Mariscos", ("Hipotiroidismo", "Levotiroxina 50 mcg")),
        ("Miguel Ángel", "Flores Castillo", "1980-04-17", "M", "55 9900 1234", "O-", "", ("Gastritis crónica", "")),
        ("Valentina", "Jiménez Ortiz", "2019-10-03", "F", "55 2121 5656", "A+", "Huevo", ("", "")),
        ("Fernando", "Reyes Aguilar", "1970-02-28", "M", "55 7878 1010", "B-", "", ("Tabaquismo 20 paquetes/año", "")),
        ("Patricia", "Mendoza Silva", "1985-08-19", "F", "55 4545 9090", "O+", "Ácido acetilsalicílico", ("", "")),
        ("Luis Alberto", "Castro Navarro", "2001-05-11", "M", "55 6060 3030", "A+", "", ("", "")),
    };

    /// <summary>
    /// c must already hold the schema. medico is written into the medico or usuario column of every
    /// consultation, prescription, appointment and document created here.
    /// </summary>
    public static void Cargar(SqliteConnection c, string medico)
    {
        var ids = new List<long>();
        foreach (var p in Pacientes)
        {
            // padecimientos goes to patologicos and meds to medicamentos, while the family,
            // lifestyle and address texts are the same for every patient. creado is backdated 40
            // days, so each patient exists before the oldest consultation, which is 20 days ago.
            ids.Add(BaseDatos.Insertar(c, "INSERT INTO pacientes (nombre, apellidos, nacimiento, sexo, telefono, tipo_sangre, alergias, patologicos, medicamentos, heredofamiliares, no_patologicos, direccion, creado) " +
                "VALUES ($1,$2,$3,$4,$5,$6,$7,$8,$9,$10,$11,$12, datetime('now','localtime','-40 day'))",
                p.nombre, p.apellidos, p.nac, p.sexo, p.tel, p.sangre, p.alergias, p.antecedentes.padecimientos, p.antecedentes.meds,
                "Madre con diabetes tipo 2; padre con hipertensión.", "Vive en casa propia con todos los servicios. Actividad física 2 veces por semana.", "Ciudad de México"));
        }
        // consulta + receta: (paciente, días de hace, motivo, dx, plan, peso, talla, ta, tad, temp, meds)
        var consultas = new (int pac, int dias, string motivo, string dx, string plan, decimal peso, decimal talla, int ta, int tad, decimal temp, (string med, string pres, string dosis, string via, string frec, string dur)[] meds)[]
        {
            (0, 20, "Cefalea de 2 días", "Migraña sin aura", "Analgésico y medidas generales. Diario de cefaleas.", 62, 1.63m, 118, 76, 36.6m, new[] { ("Naproxeno", "Tabletas 250 mg", "1 tableta", "Oral", "Cada 12 horas", "5 días") }),
            (1, 14, "Control de diabetes e hipertensión", "Diabetes tipo 2 en control; hipertensión arterial sistémica controlada", "Continuar tratamiento. Laboratorios de control en 3 meses.", 84.5m, 1.70m, 132, 84, 36.4m, new[] { ("Metformina", "Tabletas 850 mg", "1 tableta", "Oral", "Cada 12 horas con alimentos", "Continuo"), ("Losartán", "Tabletas 50 mg", "1 tableta", "Oral", "Cada 24 horas", "Continuo") }),
            (2, 9, "Tos y fiebre de 3 días", "Faringoamigdalitis aguda", "Antibiótico, antipirético y líquidos abundantes.", 24, 1.22m, 100, 64, 38.4m, new[] { ("Amoxicilina", "Suspensión 250 mg/5 ml", "7.5 ml", "Oral", "Cada 8 horas", "10 días"), ("Paracetamol", "Suspensión 160 mg/5 ml", "10 ml", "Oral", "Cada 6 horas si hay fiebre", "3 días") }),
            (7, 5, "Ardor en epigastrio", "Gastritis aguda", "Inhibidor de bomba, dieta blanda, evitar irritantes.", 78, 1.75m, 124, 80, 36.5m, new[] { ("Omeprazol", "Cápsulas 20 mg", "1 cápsula", "Oral", "Cada 24 horas en ayunas", "14 días") }),
            (4, 3, "Dolor de rodillas", "Osteoartrosis de rodillas", "Analgesia, ejercicios de fortalecimiento de cuádriceps.", 70, 1.55m, 138, 86, 36.3m, new[] { ("Paracetamol", "Tabletas 500 mg", "2 tabletas", "Oral", "Cada 8 horas", "7 días") }),
        };
        int folio = 0;
        foreach (var k in consultas)
        {
            // dias counts backwards from today, with the time fixed at 10:00. For example, with
            // dias = 20 the visit falls twenty days ago at 10:00:00.
            var cuando = DateTime.Today.AddDays(-k.dias).AddHours(10);
            var fecha = cuando.ToString("yyyy-MM-dd HH:mm:ss");
            // The vital signs fc, fr and sat are SQL literals (78, 16, 97) rather than parameters,
            // so the thirteen placeholders cover only the values that vary per consultation.
            long cid = BaseDatos.Insertar(c, "INSERT INTO consultas (paciente_id, fecha, medico, motivo, padecimiento, exploracion, diagnostico, plan, peso, talla, ta_sis, ta_dia, fc, fr, temp, sat) " +
                "VALUES ($1,$2,$3,$4,$5,$6,$7,$8,$9,$10,$11,$12,78,16,$13,97)",
                ids[k.pac], fecha, medico, k.motivo, "Paciente que acude por " + k.motivo.ToLowerInvariant() + ".", "Consciente, orientado, hidratado. Sin datos de alarma.", k.dx, k.plan, k.peso, k.talla, k.ta, k.tad, k.temp);
            // fecha[..10] keeps the yyyy-MM-dd prefix, because citas.fecha holds only the date.
            // The row is marked atendida and points at the consultation just created.
            BaseDatos.Ejecutar(c, "INSERT INTO citas (paciente_id, fecha, hora, duracion, motivo, estado, consulta_id, usuario) VALUES ($1,$2,'10:00',30,$3,'atendida',$4,$5)", ids[k.pac], fecha[..10], k.motivo, cid, medico);
            // folio starts at 0 and is pre-incremented, so the five prescriptions get folios 1 to
            // 5. recetas.folio is UNIQUE, so these numbers must not already be taken in the table.
            long rid = BaseDatos.Insertar(c, "INSERT INTO recetas (folio, paciente_id, consulta_id, fecha, medico, diagnostico, indicaciones) VALUES ($1,$2,$3,$4,$5,$6,$7)",
                ++folio, ids[k.pac], cid, fecha, medico, k.dx, k.plan);
            // One receta_items row is written per tuple in meds, linked through the id returned
            // for the prescription.
            foreach (var m in k.meds)
                BaseDatos.Ejecutar(c, "INSERT INTO receta_items (receta_id, medicamento, presentacion, dosis, via, frecuencia, duracion) VALUES ($1,$2,$3,$4,$5,$6,$7)", rid, m.med, m.pres, m.dosis, m.via, m.frec, m.dur);
        }
        // Citas próximas
        var citas = new (int dias, string hora, int pac, string motivo, string estado)[]
        {
            (0, "09:00", 5, "Chequeo general", "confirmada"),
            (0, "09:30", 1, "Revisión de laboratorios", "confirmada"),
            (0, "10:30", 6, "Control de tiroides", "programada"),
            (0, "12:00", 8, "Vacunación y control de niño sano", "programada"),
            (0, "16:00", 9, "Consulta de primera vez", "programada"),
            (1, "09:00", 3, "Control de colesterol", "programada"),
            (1, "11:00", 10, "Dolor lumbar", "programada"),
            (2, "10:00", 11, "Certificado médico", "programada"),
            (3, "09:30", 0, "Seguimiento de migraña", "programada"),
            (4, "13:00", 2, "Revisión posterior a tratamiento", "programada"),
            (7, "10:00", 4, "Control de presión arterial", "programada"),
        };
        // Upcoming appointments are dated forward from today, with dias from 0 to 7, and their
        // times are given as HH:MM text. They carry no consulta_id.
        foreach (var t in citas)
            BaseDatos.Ejecutar(c, "INSERT INTO citas (paciente_id, fecha, hora, duracion, motivo, estado, usuario) VALUES ($1,$2,$3,30,$4,$5,$6)",
                ids[t.pac], DateTime.Today.AddDays(t.dias).ToString("yyyy-MM-dd"), t.hora, t.motivo, t.estado, medico);
        // Documento de laboratorio de ejemplo
        var datos = Encoding.UTF8.GetBytes("LABORATORIO CLÍNICO (EJEMPLO)\nPaciente: José Luis Hernández Ruiz\n\nGlucosa en ayuno: 118 mg/dL\nHemoglobina glucosilada (HbA1c): 6.8 %\nColesterol total: 182 mg/dL\nTriglicéridos: 160 mg/dL\nCreatinina: 0.9 mg/dL\n");
        // bytes receives datos.Length, the UTF-8 byte count, which exceeds the character count
        // because accented letters such as Í take two bytes each. The document belongs to ids[1],
        // the second patient, whose name the text repeats.
        BaseDatos.Ejecutar(c, "INSERT INTO documentos (paciente_id, nombre, tipo, categoria, bytes, datos, nota, usuario) VALUES ($1,'Laboratorios de control.txt','text/plain','laboratorio',$2,$3,'Traídos por el paciente',$4)", ids[1], datos.Length, datos, medico);
        // Usuario por defecto: Recepción
        BaseDatos.Ejecutar(c, "INSERT INTO usuarios (nombre, rol, nip) VALUES ('Recepción','recepcion',$1)", Seguridad.Hash("0000"));
    }
}
