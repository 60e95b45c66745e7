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

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		[SerializeField] internal Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] internal Vector2 m_Spacing;
		[SerializeField] internal Constraint m_Constraint;
		[SerializeField] internal int m_ConstraintCount = 2;
		public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
		public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
		public Constraint constraint { get { return m_Constraint; } set { m_Constraint = value; } }
		public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Math.Max(1, value); } }

		int columns
		{
			get
			{
				int n = activeChildCount;
				if (m_Constraint == Constraint.FixedColumnCount) return m_ConstraintCount;
				if (m_Constraint == Constraint.FixedRowCount) return (n + m_ConstraintCount - 1) / m_ConstraintCount;
				return 1;
			}
		}
		int rows
		{
			get
			{
				int n = activeChildCount;
				if (m_Constraint == Constraint.FixedColumnCount) return (n + m_ConstraintCount - 1) / m_ConstraintCount;
				if (m_Constraint == Constraint.FixedRowCount) return m_ConstraintCount;
				// flexible: as many columns as the own width holds
				float w = ((RectTransform)transform).rect.width;
				int x = Math.Max(1, (int)Math.Floor((w - m_Padding.horizontal + m_Spacing.x + 0.001f) / (m_CellSize.x + m_Spacing.x)));
				return (n + x - 1) / x;
			}
		}
		public float minWidth { get { return m_Padding.horizontal + (m_CellSize.x + m_Spacing.x) * columns - m_Spacing.x; } }
		public float minHeight { get { return m_Padding.vertical + (m_CellSize.y + m_Spacing.y) * rows - m_Spacing.y; } }
	}
}
