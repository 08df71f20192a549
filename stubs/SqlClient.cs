// Replacement for SQL Server's client, which these machines lack: the ADO.NET names that the site
// uses are pointed at MySqlConnector, and MariaDB holds the tables and procedures (db/okmall.sql).
global using SqlConnection = MySqlConnector.MySqlConnection;
global using SqlCommand = MySqlConnector.MySqlCommand;
global using SqlParameter = MySqlConnector.MySqlParameter;
global using SqlDataReader = MySqlConnector.MySqlDataReader;
global using SqlDataAdapter = MySqlConnector.MySqlDataAdapter;
