// Working replacement for the Unity SQLite kit (SqliteDatabase, DataTable), an outside package that no registry
// serves, on NuGet's Microsoft.Data.Sqlite. As in a Unity build, the shipped database stays untouched: the first
// open copies it from Application.streamingAssetsPath to Application.persistentDataPath, and every query goes there.
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class DataTable {
	public List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
}

public class SqliteDatabase {
	private SqliteConnection connessione;

	public SqliteDatabase(string dbName) {
		string copia = Path.Combine(Application.persistentDataPath, dbName);
		if (!File.Exists(copia)) {
			Directory.CreateDirectory(Application.persistentDataPath);
			File.Copy(Path.Combine(Application.streamingAssetsPath, dbName), copia);
		}
		connessione = new SqliteConnection("Data Source=" + copia);
		connessione.Open();
	}

	public DataTable ExecuteQuery(string query) {
		DataTable risultato = new DataTable();
		using (SqliteDataReader reader = comando(query).ExecuteReader()) {
			while (reader.Read()) {
				Dictionary<string, object> riga = new Dictionary<string, object>();
				for (int i = 0; i < reader.FieldCount; i++) {
					object valore = reader.IsDBNull(i) ? null : reader.GetValue(i);
					riga[reader.GetName(i)] = valore is long ? (int)(long)valore : valore;
				}
				risultato.Rows.Add(riga);
			}
		}
		return risultato;
	}

	public void ExecuteNonQuery(string query) {
		comando(query).ExecuteNonQuery();
	}

	private SqliteCommand comando(string query) {
		SqliteCommand sql = connessione.CreateCommand();
		sql.CommandText = query;
		return sql;
	}
}
