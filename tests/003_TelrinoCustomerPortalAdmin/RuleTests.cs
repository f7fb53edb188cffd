/*
 * Checks the data-layer and control rules that the admin tabs depend on, without going through the
 * served site. Each test builds its own rows in the test database, either through PortalDb or with
 * plain SQL, then runs one data class or one control and compares what comes back. The constructor
 * must run before any data class is built, and xUnit makes a new instance for every test. Rows are
 * named with PortalDb.Unique and later selected by that prefix, so data left by other tests in the
 * shared database does not change the results.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Telrino.OnTime.DataLayer;
using Telrino.WebControls;
using Xunit;

namespace Telrino.Tests.CustomerPortalAdmin
{
	/// <summary>
	/// The rules the tabs rest on: the project tree list, the menu's postback, the stored field lists, filters and visible projects.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Data classes built without a connection string read the AppSettings stored here, so this
		/// has to happen before any of them is created.
		/// </summary>
		public RuleTests() => PortalDb.UseTestDatabase();

		[Fact]
		public void HierarchyDropDown_ListsChildrenIndentedUnderTheirParent_AfterTheRootItemZero()
		{
			var table = new DataTable();
			table.Columns.Add("ProjectId", typeof(int));
			table.Columns.Add("ParentId", typeof(int));
			table.Columns.Add("Name", typeof(string));
			// Rows 1 and 3 are roots (parent 0), 4 and 2 are their children, and 5 and 6 point at
			// each other, so neither of them ever reaches parent 0.
			table.Rows.Add(1, 0, "Alpha");
			table.Rows.Add(2, 3, "Gamma child");
			table.Rows.Add(3, 0, "Gamma");
			table.Rows.Add(4, 1, "Alpha child");
			table.Rows.Add(5, 6, "Loop");
			table.Rows.Add(6, 5, "Loop too");
			var list = new HierarchyDropDown { DataTextField = "Name" };
			list.DataTableSource = table;
			list.DataIdField = "ProjectId";
			list.DataParentField = "ParentId";
			list.RootItemText = "All projects";
			list.ShowRootItem = true;
			list.DataBind();
			// Expected order: the root item "0", then Alpha (1) followed by its child 4, then
			// Gamma (3) followed by its child 2. The looped pair 5 and 6 has no path to a root and
			// is expected to be left out.
			Assert.Equal(new[] { "0", "1", "4", "3", "2" }, list.Items.Cast<System.Web.UI.WebControls.ListItem>().Select(i => i.Value));
			Assert.Equal("All projects", list.Items[0].Text);
			// One level of depth is expected as three non-breaking spaces in front of the name.
			Assert.Equal("\u00a0\u00a0\u00a0Alpha child", list.Items[2].Text);
			Assert.DoesNotContain(list.Items.Cast<System.Web.UI.WebControls.ListItem>(), i => i.Selected);
		}

		[Fact]
		public void PortalSettings_KeepEachFieldListInOrderWithDefaults()
		{
			var handler = new CustomerPortalSettingsHandler();
			CustomerPortalSettings settings = handler.GetCustomerPortalSettings();
			// An unset default is an empty string, so the second add field below is expected to
			// come back with "" rather than null.
			Assert.Equal("", new FieldTemplate().DefaultValue);
			settings.AccessibleFields.ViewFeatureFields.Clear();
			settings.AccessibleFields.ViewFeatureFields.Add(new FieldTemplate { FieldId = 9, Selected = true, DisplayOrder = 1 });
			settings.AccessibleFields.ViewFeatureFields.Add(new FieldTemplate { FieldId = 3, Selected = true, DisplayOrder = 2 });
			// The first entry is unselected but has a default, so the round trip has to keep
			// unselected fields and their defaults as well.
			settings.AccessibleFields.AddDefectFields = new ArrayList { new FieldTemplate { FieldId = 5, DefaultValue = "True" }, new FieldTemplate { FieldId = 2, Selected = true, DisplayOrder = 1 } };
			// Bits 2 and 4 together give 6, the value expected back.
			settings.FeatureEditSettings = 2 | 4;
			handler.UpdateCustomerPortalSettings(settings);

			CustomerPortalSettings stored = handler.GetCustomerPortalSettings();
			Assert.Equal(new[] { 9, 3 }, stored.AccessibleFields.ViewFeatureFields.Select(f => f.FieldId));
			var add = stored.AccessibleFields.AddDefectFields.Cast<FieldTemplate>().ToArray();
			Assert.Equal(new[] { 5, 2 }, add.Select(f => f.FieldId));
			Assert.Equal(new[] { "True", "" }, add.Select(f => f.DefaultValue));
			Assert.Equal(new[] { false, true }, add.Select(f => f.Selected));
			Assert.Equal(6, stored.FeatureEditSettings);
			// EditDefectFields is never touched, so its count shows that lists left alone survive
			// the save.
			Assert.Equal(settings.AccessibleFields.EditDefectFields.Count, stored.AccessibleFields.EditDefectFields.Count);
		}

		[Fact]
		public void Filters_OfAUserAreTheSharedOnesAndTheirOwnPrivateOnes()
		{
			string name = PortalDb.Unique("Filter");
			// Three filters of one type: a shared one (not private, user 0), one private to user
			// 901 and one private to user 902.
			foreach (var row in new[] { Tuple.Create("shared", false, 0), Tuple.Create("mine", true, 901), Tuple.Create("theirs", true, 902) })
				PortalDb.Db.ExecuteNonQuery("INSERT INTO filters (name, filtertype, private, userid, filterstring) VALUES (@n, @t, @p, @u, 'StatusTypeId = 1')",
					DataAccess.Param("n", name + row.Item1), DataAccess.Param("t", (int)FilterTypes.Defect), DataAccess.Param("p", row.Item2), DataAccess.Param("u", row.Item3));
			// Strips the unique prefix and sorts, so only this test's filters are compared,
			// whatever else the table holds.
			Func<DataSet, string[]> names = ds => ds.Tables[0].Select("Name Like '" + name + "%'").Select(r => ((string)r["Name"]).Substring(name.Length)).OrderBy(n => n).ToArray();
			// User 901 is expected to see the shared filter and its own private one, but not the
			// one belonging to 902.
			Assert.Equal(new[] { "mine", "shared" }, names(new Filters().GetByUserId(901)));
			// Listing by type ignores privacy and returns all three.
			Assert.Equal(new[] { "mine", "shared", "theirs" }, names(new Filters().GetByFilterType(FilterTypes.defect)));
			Assert.Empty(names(new Filters().GetByFilterType(FilterTypes.CustomerPortalFeatures)));
			// The filter id is taken from user 902's list, which is the only list that includes
			// "theirs".
			int id = (int)new Filters().GetByUserId(902).Tables[0].Select("Name = '" + name + "theirs'")[0]["FilterId"];
			Filter filter = new Filters().GetByFilterId(id);
			Assert.True(filter.IsFilterValid());
			Assert.Equal("StatusTypeId = 1", filter.GetSqlFilterString());
		}

		[Fact]
		public void VisibleProjects_AreThoseTheUserMayView_WithTheirParents()
		{
			var projects = new Projects();
			var top = new Project { Name = PortalDb.Unique("Top") };
			projects.AddProject(top);
			// Only the child is granted ViewFeatures below. Top has no permission, and Other has
			// none and no link to the child.
			var child = new Project { Name = top.Name + "Child", ParentId = top.ProjectId };
			projects.AddProject(child);
			var other = new Project { Name = top.Name + "Other" };
			projects.AddProject(other);
			var user = new Users(PortalDb.ConString).GetByLoginId(PortalDb.AddUser(false, true));
			PortalDb.Db.ExecuteNonQuery("INSERT INTO userprojectpermissions (userid, projectid, feature) VALUES (@u, @p, @f)",
				DataAccess.Param("u", user.UserId), DataAccess.Param("p", child.ProjectId), DataAccess.Param("f", (int)SecuredProjectFeatures.ViewFeatures));
			DataTable visible = projects.GetVisibleProjects(user.Permissions).Tables[0];
			// Top is expected alongside the child because a visible project brings its parents
			// with it, while Other stays hidden.
			Assert.Equal(new[] { top.ProjectId, child.ProjectId }, visible.Select("Name Like '" + top.Name + "%'", "ProjectId").Select(r => (int)r["ProjectId"]));
			// Path lists the ids from the root down, each one wrapped in "|", for example
			// "|12|13|".
			Assert.Equal("|" + top.ProjectId + "|" + child.ProjectId + "|", visible.Select("ProjectId = " + child.ProjectId)[0]["Path"]);
		}
	}
}
