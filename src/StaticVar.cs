/*
 * Holds process-wide static state shared across the forms: the lists of thread wrappers that
 * MainForm joins and interrupts when it closes, the home tab control and the active tab, the SQL
 * connection string read from settings, and the SQL texts for combo lists.
 */
namespace LanneVia.Sync.WinForms;

public class ThreadCollection
{
	#region Variables
	/// <summary>
	/// The thread that shutdown joins for up to 3 seconds and interrupts if it is still running.
	/// </summary>
	public Thread thread;
	#endregion
}

class StaticVar
{
	public StaticVar() { }

	#region Variables static

	//-------------------------------------------------------------------------------
	// Gestion des threads
	public static List<ThreadCollection> threadCollections = new List<ThreadCollection>();
	/// <summary>
	/// MainForm closes these threads only after threadCollections, under the same 10-second overall
	/// limit, then clears both lists.
	/// </summary>
	public static List<ThreadCollection> threadSync = new List<ThreadCollection>();

	// Sections
	public static TabControl tabcontrolHome = null;

	// Gestion des tabs
	public static TabPage tabpageActive = null;

	// GridView
	public static DataGridView dgv = null;

	// Variables de test
	public static TabPage tabpageInactive = null;

	// Variables sql connection
	public static string sqlConnectionString = Properties.Settings.Default.ProdSqlString;

	#endregion

	#region Variables SQL

	/// <summary>
	/// Every combo query here returns two columns, CODE for the key and VALUE for the label.
	/// </summary>
	public static string queryComboSoftware = @"
select CODE = Code,VALUE = Name from Setting.Softwares
";

	public static string queryComboOffice = @"
select CODE = Code,VALUE = Name from Setting.Entities
";

	public static string queryComboCurrency = @"
select CODE = Code,VALUE = Symbol from Setting.Currencies
";

	public static string queryComboCountries = @"
select CODE = ISO3,VALUE = [Name] from Setting.Countries
";

	public static string queryComboOfficeSoftware = @"
select CODE = os.Id, VALUE = o.Name+' | '+s.Name 
from 
	[Setting].EntitySoftwares os
	inner join [Setting].Entities o on o.Code = os.EntityCode
	inner join [Setting].Softwares s on s.Code = os.SoftwareCode 
";

	/// <summary>
	/// Returns only active sync tables, sorted by their Order column.
	/// </summary>
	public static string queryComboTablesSync = @"
select CODE = sync.Id, VALUE = sync.Name 
from 
	Setting.SyncTables sync
where 
	sync.IsActive = 1
order by sync.[Order] asc
";

	/// <summary>
	/// Lists base tables in the External schema; CODE is the upper-cased table name, while VALUE
	/// keeps its original case.
	/// </summary>
	public static string queryComboTablesSyncAll = @"
select CODE = upper(TABLE_NAME), VALUE = TABLE_NAME from INFORMATION_SCHEMA.TABLES where TABLE_SCHEMA = 'External' and TABLE_TYPE = 'BASE TABLE' order by TABLE_NAME
";

	public static string queryComboCompagnies = "select CODE = i.Code, VALUE = i.Name from Core.Insurers i order by i.Name";
	public static string queryComboApporteurs = "select CODE = i.Code, VALUE = i.Name from Core.Introducers i order by i.Name";
	public static string queryComboGaranties = "select CODE = c.Code, VALUE = c.Name from Setting.InsuranceCoverages c order by c.Name";
	public static string queryComboProduits = "select CODE = c.Code, VALUE = c.Name from Setting.InsuranceProducts c order by c.Name";
	/// <summary>
	/// Both CODE and VALUE hold the table name from the spy schema.
	/// </summary>
	public static string queryComboLogtable = "select CODE = TABLE_NAME,[VALUE] = table_name from INFORMATION_SCHEMA.tables where TABLE_SCHEMA = 'spy' order by table_name";

	#endregion
}
