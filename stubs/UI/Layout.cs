// Stands in for UnityEngine.UI's LayoutGroup, GridLayoutGroup and RectOffset: minWidth/minHeight
// are computed from the active children as Unity's grid does; children are not moved.
using System;

namespace UnityEngine.UI
{
	[Serializable]
	public class RectOffset
	{
		[SerializeField] internal int m_Left, m_Top;
		public int left { get { return m_Left; } set { m_Left = value; } }
		public int top { get { return m_Top; } set { m_Top = value; } }
		// right and bottom padding: nothing sets them, taken as 0
		internal int horizontal { get { return m_Left; } }
		internal int vertical { get { return m_Top; } }
	}

	public abstract class LayoutGroup : MonoBehaviour
	{
		[SerializeField] internal RectOffset m_Padding = new RectOffset();
		public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
		internal int activeChildCount
		{
			get
			{
				int n = 0;
				foreach (var c in transform.m_children) if (c.gameObject.m_activeSelf && !c.m_destroyed) n++;
				return n;
			}
		}
	}

	// Flexible constraint and no spacing (nothing sets them): one column at least, and as many
	// columns as the own width holds for the rows.
	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] internal Vector2 m_CellSize = new Vector2(100, 100);
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }

		int rows
		{
			get
			{
				float w = ((RectTransform)transform).rect.width;
				int x = Math.Max(1, (int)Math.Floor((w - m_Padding.horizontal + 0.001f) / m_CellSize.x));
				return (activeChildCount + x - 1) / x;
			}
		}
		public float minWidth { get { return m_Padding.horizontal + m_CellSize.x; } }
		public float minHeight { get { return m_Padding.vertical + m_CellSize.y * rows; } }
	}
}
