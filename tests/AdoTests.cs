/*
 * Checks how the recorder writes ADO.NET objects into the script. DataSets passed to a hooked call
 * are saved as grid entries before and after the call. Tables, columns, rows, constraints,
 * relations and their collections are named by their path from the owning DataSet, and
 * SqlParameters by their collection. Each test runs Hooked members or Recording.Hook inside
 * Recording.Script, which returns only the Script.vb text that the action appended, and matches
 * that text with Recording.Expect.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace EvnoVex.Tests
{
	public class AdoTests
	{
		/// <summary>
		/// AddRow really runs through the hook, so the table ends with two rows. The grid file
		/// gains one line for each saved state of the changed table, and the script refers to the
		/// after-call state.
		/// </summary>
		[Fact]
		public void DataSetsAreSavedAsGridsBeforeAndAfterTheCall()
		{
			DataSet dataSet = new DataSet("Shop");
			DataTable orders = dataSet.Tables.Add("Orders");
			orders.Columns.Add("Id", typeof(int));
			orders.Rows.Add(1);
			// An empty table gets an "is empty" comment instead of a grid entry.
			dataSet.Tables.Add("Empty");
			Hooked hooked = new Hooked();
			string grid = null;
			// Added wraps Script, so grid gets only the lines this call appends to datasets.grd,
			// while script gets the Script.vb text.
			string script = Recording.Script(() => grid = Recording.Added("datasets.grd", () => hooked.AddRow(dataSet)));

			Assert.Equal(2, orders.Rows.Count);
			// The DataSet's generated variable name is read from the call line, so the expected
			// comments can be built from it.
			string name = Regex.Match(script, @"Hooked_\d+\.AddRow \((DataSet_\d+)\)").Groups[1].Value;
			// The changed table is written before the call and again after the AddRow line, so the
			// same pattern is expected on both sides of the call.
			string changed = "'" + name + ".Tables(\"Orders\") : \nDATASET_XML(#)\n";
			Recording.Expect(script, changed + "'" + name + ".Tables(\"Empty\") is empty\n", "AddRow (" + name + ")\n" + changed);
			MatchCollection lines = Regex.Matches(grid, @"(\d+):(\d+),Shop Orders\n");
			Assert.Equal(2, lines.Count);
			Assert.Contains("DATASET_XML(" + lines[1].Groups[1].Value + ")\n", script);
			Assert.True(File.Exists(Recording.Folder + "datasets/" + lines[1].Groups[2].Value + ".xml"));

			// Passing the same, unchanged DataSet again yields only a "has not been changed"
			// comment.
			string unchanged = Recording.Script(() => hooked.Take(dataSet));
			Assert.Contains("'" + name + " has not been changed\n", unchanged);

			// A DataSet inside an array is named by its element, value_#(0), rather than by a
			// DataSet variable.
			string array = Recording.Script(() => hooked.Take(new DataSet[] { dataSet.Copy() }));
			Recording.Expect(array, "'value_#(0).Tables(\"Orders\") : \nDATASET_XML(#)\n");
		}

		[Fact]
		public void AdoObjectsAreNamedByTheirOwners()
		{
			DataSet dataSet = new DataSet("Names");
			DataTable parent = dataSet.Tables.Add("Parent");
			parent.Columns.Add("Id", typeof(int));
			parent.Rows.Add(1);
			DataTable child = dataSet.Tables.Add("Child");
			child.Columns.Add("ParentId", typeof(int));
			DataRelation relation = dataSet.Relations.Add("Link", parent.Columns["Id"], child.Columns["ParentId"]);
			child.Rows.Add(1);
			child.Rows.Add(1);
			// After AcceptChanges, Delete marks the first child row Deleted while it stays in the
			// collection, so the second row keeps index 1, as the expected Rows(1) name shows.
			child.AcceptChanges();
			child.Rows[0].Delete();
			Hooked hooked = new Hooked();
			// Recording the DataSet as an argument gives it the script name that every expected
			// owner path starts with.
			string named = Recording.Script(() => hooked.Take(dataSet));
			string ds = Regex.Match(named, @"Hooked_\d+\.Take \((DataSet_\d+)\)").Groups[1].Value;

			// owned and names are parallel arrays, pairing each object with the owner path
			// expected in its log line.
			object[] owned = {
				parent, parent.Columns["Id"], parent.Rows[0], parent.Constraints[0], relation, dataSet.Tables,
				parent.Columns, parent.Rows, parent.Constraints, dataSet.Relations, parent.ChildRelations, child.ParentRelations,
				child.Rows[1]
			};
			string[] names = {
				ds + ".Tables(\"Parent\")", ds + ".Tables(\"Parent\").Columns(\"Id\")", ds + ".Tables(\"Parent\").Rows(0)",
				ds + ".Tables(\"Parent\").Constraints(\"" + parent.Constraints[0].ConstraintName + "\")", ds + ".Relations(\"Link\")",
				ds + ".Tables", ds + ".Tables(\"Parent\").Columns", ds + ".Tables(\"Parent\").Rows", ds + ".Tables(\"Parent\").Constraints",
				ds + ".Relations", ds + ".Tables(\"Parent\").ChildRelations", ds + ".Tables(\"Child\").ParentRelations",
				ds + ".Tables(\"Child\").Rows(1)"
			};
			for (int i = 0; i < owned.Length; i++)
			{
				object self = owned[i];
				// GetHashCode is hooked straight on each object, so the only thing that varies in
				// the log line is the object's name.
				string script = Recording.Script(() => Recording.Hook(self.GetType().GetMethod("GetHashCode"), self));
				// Quotes are doubled because the name sits inside the lr.log string literal, so
				// Tables("Parent") becomes Tables(""Parent"").
				Recording.Expect(script, "lr.log (\"Event # : " + names[i].Replace("\"", "\"\"") + ".GetHashCode\")\n");
			}
		}

		[Fact]
		public void ParametersAreNamedByTheirCollection()
		{
			// No connection is opened; the command only supplies a Parameters collection for the
			// hooked members to act on.
			SqlCommand command = new SqlCommand("select @p");
			SqlParameter parameter = command.Parameters.Add("@p", SqlDbType.Int);
			SqlParameter added = new SqlParameter("@q", 2);
			string script = Recording.Script(() =>
			{
				// Reading Parameters through the hook gives the collection a script variable, and
				// the next two calls are named relative to it.
				Recording.Hook(typeof(SqlCommand).GetProperty("Parameters", typeof(SqlParameterCollection)).GetGetMethod(), command);
				// The setter is named by the collection and the key @p, and the script casts the
				// indexed item back to SqlParameter before assigning 5I.
				Recording.Hook(typeof(SqlParameter).GetProperty("Value", typeof(object)).GetSetMethod(), parameter, 5);
				Recording.Hook(typeof(SqlParameterCollection).GetMethod("Add", new Type[] { typeof(object) }), command.Parameters, added);
			});

			Assert.Equal(5, parameter.Value);
			// The private _parent field shows that the hooked Add really attached the parameter to
			// command.Parameters.
			Assert.Same(command.Parameters, added.GetType().GetField("_parent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(added));
			string collection = Regex.Match(script, @"(SqlParameterCollection_\d+) = SqlCommand_\d+\.Parameters \(\)\n").Groups[1].Value;
			Assert.NotEqual("", collection);
			// Add(object) is written with its argument cast to Object, so the script calls the
			// same overload.
			Recording.Expect(script,
				"lr.log (\"Event # : " + collection + "(\"\"@p\"\").set_Value\")\nDirectCast(" + collection + "(\"@p\"), Data.SqlClient.SqlParameter).Value = 5I\n",
				"Int32_# = " + collection + ".Add (DirectCast(SqlParameter_#, Object))\n");
		}
	}
}
