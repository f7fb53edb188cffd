using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace Telrino.WinControls
{
  /// <summary>
  /// A tree view filled from a self-referencing table: each row becomes a node under the row
  /// whose DataTagField equals its DataParentField (0 = top level). Node tags are the Int32 tag
  /// values; with ShowRootParent the top level hangs under one root node tagged 0.
  /// </summary>
  public class DataTreeView : TreeView
  {
    private DataTable _dataTableSource = null;
    private bool _showRootParent = false;
    private string _rootNodeText = "";
    private string _dataParentField = "";
    private string _dataTagField = "";
    private string _dataTextField = "";

    public DataTreeView()
    {
    }

    public DataTable DataTableSource { set { _dataTableSource = value; } }
    public bool ShowRootParent { set { _showRootParent = value; } }
    public string RootNodeText { set { _rootNodeText = value; } }
    public string DataParentField { set { _dataParentField = value; } }
    public string DataTagField { set { _dataTagField = value; } }
    public string DataTextField { set { _dataTextField = value; } }

    /// <summary>
    /// Rebuilds all nodes from DataTableSource.
    /// </summary>
    public void RefreshDataTree()
    {
      Nodes.Clear();
      if(_dataTableSource == null)
      {
        return;
      }

      // children by parent id, in table order
      Hashtable children = new Hashtable();
      foreach(DataRow dr in _dataTableSource.Rows)
      {
        if(dr.RowState == DataRowState.Deleted)
        {
          continue;
        }
        int parentId = dr[_dataParentField] == DBNull.Value ? 0 : Convert.ToInt32(dr[_dataParentField]);
        ArrayList list = (ArrayList)children[parentId];
        if(list == null)
        {
          list = new ArrayList();
          children[parentId] = list;
        }
        list.Add(dr);
      }

      if(_showRootParent)
      {
        TreeNode root = new TreeNode(_rootNodeText);
        root.Tag = 0;
        Nodes.Add(root);
        AddChildren(root.Nodes, 0, children);
      }
      else
      {
        AddChildren(Nodes, 0, children);
      }
    }

    private void AddChildren(TreeNodeCollection nodes, int parentId, Hashtable children)
    {
      ArrayList list = (ArrayList)children[parentId];
      if(list == null)
      {
        return;
      }

      foreach(DataRow dr in list)
      {
        int id = Convert.ToInt32(dr[_dataTagField]);
        TreeNode tn = new TreeNode(dr[_dataTextField].ToString());
        tn.Tag = id;
        nodes.Add(tn);
        AddChildren(tn.Nodes, id, children);
      }
    }

    /// <summary>
    /// The expanded state of every node with children, as "tag:1" (expanded) or "tag:0"
    /// (collapsed) entries joined by ";".
    /// </summary>
    public string GetTreeState()
    {
      StringBuilder sb = new StringBuilder();
      AppendState(Nodes, sb);
      return sb.ToString();
    }

    private void AppendState(TreeNodeCollection nodes, StringBuilder sb)
    {
      foreach(TreeNode tn in nodes)
      {
        if(tn.Nodes.Count > 0)
        {
          if(sb.Length > 0)
          {
            sb.Append(";");
          }
          sb.Append(tn.Tag).Append(":").Append(tn.IsExpanded ? "1" : "0");
          AppendState(tn.Nodes, sb);
        }
      }
    }

    /// <summary>
    /// Expands or collapses the nodes named in a GetTreeState string; nodes it does not name
    /// keep their state.
    /// </summary>
    public void SetTreeState(string state)
    {
      if(state == null || state == "")
      {
        return;
      }

      Hashtable expanded = new Hashtable();
      foreach(string entry in state.Split(';'))
      {
        string[] parts = entry.Split(':');
        if(parts.Length == 2)
        {
          expanded[parts[0]] = parts[1] == "1";
        }
      }
      ApplyState(Nodes, expanded);
    }

    private void ApplyState(TreeNodeCollection nodes, Hashtable expanded)
    {
      foreach(TreeNode tn in nodes)
      {
        object exp = expanded[Convert.ToString(tn.Tag)];
        if(exp != null)
        {
          if((bool)exp)
          {
            tn.Expand();
          }
          else
          {
            tn.Collapse();
          }
        }
        ApplyState(tn.Nodes, expanded);
      }
    }

    /// <summary>
    /// Selects the first node whose tag equals tag (which raises AfterSelect); does nothing when
    /// there is none.
    /// </summary>
    public void SelectNodeByTag(int tag)
    {
      TreeNode tn = FindNodeByTag(Nodes, tag);
      if(tn != null)
      {
        SelectedNode = tn;
      }
    }

    private TreeNode FindNodeByTag(TreeNodeCollection nodes, int tag)
    {
      foreach(TreeNode tn in nodes)
      {
        if(tn.Tag is int && (int)tn.Tag == tag)
        {
          return tn;
        }
        TreeNode found = FindNodeByTag(tn.Nodes, tag);
        if(found != null)
        {
          return found;
        }
      }
      return null;
    }
  }
}
