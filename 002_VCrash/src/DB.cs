using System.Data;

namespace VCrash
{
	/// <summary>
	/// The vehicle database read from data\vehicles.vcd: one table, vehicles.
	/// </summary>
	public class DB : DataSet
	{
		public DB()
		{
			DataSetName	= "DB";
			DataTable	table	= Tables.Add("vehicles");
			foreach(string column in new string[] { "id", "category", "manufacturer", "model", "group" })
				table.Columns.Add(column);
		}

		public DataTable	vehicles	{	get {	return Tables["vehicles"];	}	}
	}
}
