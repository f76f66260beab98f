// Stand-in for the host's graphics interface (Autodesk.AutoCAD.GraphicsInterface): drawables and the transient manager (bookkeeping, no display).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
	[Serializable]
	public class Drawable : RXObject
	{
		protected Drawable() { }
	}

	public enum TransientDrawingMode { Main, Sprite, DirectShortTerm, Highlight, DirectTopmost, Contrast }

	/// <summary>Keeps the transients shown and counts their updates.</summary>
	public sealed class TransientManager
	{
		internal sealed class Entry
		{
			public Drawable Drawable;
			public TransientDrawingMode Mode;
			public int SubDrawingMode;
			public int Updates;
		}

		internal List<Entry> Transients { get; } = new List<Entry>();

		public static TransientManager CurrentTransientManager { get; } = new TransientManager();

		private TransientManager() { }

		/// <summary>
		/// viewportNumbers is ignored here, whereas the host draws the transient only in the listed
		/// viewports.
		/// </summary>
		public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
		{
			if (Transients.Any(t => t.Drawable == drawable))
				return false;
			Transients.Add(new Entry { Drawable = drawable, Mode = mode, SubDrawingMode = subDrawingMode });
			return true;
		}

		public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
		{
			foreach (Entry entry in Transients.Where(t => t.Drawable == drawable))
				entry.Updates++;
		}

		public bool EraseTransients(TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
			=> Transients.RemoveAll(t => t.Mode == mode && t.SubDrawingMode == subDrawingMode) > 0;
	}
}
