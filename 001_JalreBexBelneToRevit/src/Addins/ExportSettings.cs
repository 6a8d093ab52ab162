/*
 * Holds one set of export options as plain value fields, exposed partly through properties and
 * partly through paired Get/Set methods that just read or write the backing field. Callers copy a
 * set with CloneSettings and test two sets with IsEquivalentTo. Every field is a bool, float, int
 * or enum, so the shallow copy yields a fully independent set. A new instance starts with false,
 * zero and the first enum member everywhere.
 */
using System.Runtime.CompilerServices;

namespace JalreBex.BelneTo.Revit
{
    public partial class ExportSettings
    {
        /// <summary>
        /// Paired with smallObjectThreshold; neither setter checks its value, so any float,
        /// negative or NaN included, is stored as given.
        /// </summary>
        private bool excludeSmallObjects;
        private float smallObjectThreshold;
        /// <summary>
        /// exportContent, exportTextures, collapseMode and exportDetail start as Model, Export,
        /// ByElement and Low, the zero member of each enum, until a setter runs.
        /// </summary>
        private ExportSettings.ExportContentKind exportContent;
        private ExportSettings.TextureExportMode exportTextures;
        private ExportSettings.CollapseModeKind collapseMode;
        private bool includeLinkedFiles;
        private bool exportVegetation;
        private ExportSettings.ExportDetailLevel exportDetail;
        /// <summary>
        /// ExportOptionKind declares no named members; this field starts at 0, and any other value
        /// can only arrive through a cast to the enum.
        /// </summary>
        private ExportSettings.ExportOptionKind exportOption;
        private bool useTelriroMaterials;
        private bool useTelriroObjects;
        private bool exportBimInfo;
        private bool useFullUV;
        /// <summary>
        /// synchPort is a plain int with no range check, starting at 0; it and useFullUV are the
        /// only state IsEquivalentTo can be told to skip.
        /// </summary>
        private int synchPort;
        private bool excludeMEP;

        internal enum ExportContentKind { Model, SelectedOnly }
        internal enum TextureExportMode { Export, Standard, None }
        internal enum CollapseModeKind { ByElement, ByFamily, ByMaterial, None, ByGroup, ByGroupHierarchy }
        internal enum ExportDetailLevel { Low, Medium, High }
        internal enum ExportOptionKind { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal object CloneSettings()
        {
            // MemberwiseClone copies each field bit for bit, and since none is a reference type,
            // changing the copy never affects the original. The result is typed object, so callers
            // must cast it back to ExportSettings.
            return this.MemberwiseClone();
        }

		/// <summary>
		/// Compares field by field and returns false at the first difference, so the order of
		/// checks affects only speed, not the outcome. other must not be null, or the first
		/// property read throws NullReferenceException. The float threshold is compared exactly,
		/// with no tolerance.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool IsEquivalentTo
(
			ExportSettings other,
			bool ignoreMeshOptions = false)
        {
            if (this.ExcludeSmallObjects != other.ExcludeSmallObjects)
                return false;
            if (this.GetSmallObjectThreshold() != other.GetSmallObjectThreshold())
                return false;
			if (this.ExportContent != other.ExportContent)
				return false;
			if (this.ExportTextures != other.ExportTextures)
				return false;
			if (this.CollapseMode != other.CollapseMode)
				return false;
            if (this.GetIncludeLinkedFiles() != other.GetIncludeLinkedFiles())
                return false;
            if (this.GetExportVegetation() != other.GetExportVegetation())
                return false;
            if (this.ExportDetail != other.ExportDetail)
                return false;
            if (this.GetExportOption() != other.GetExportOption())
                return false;
            if (this.GetUseTelriroMaterials() != other.GetUseTelriroMaterials())
                return false;
            if (this.GetUseTelriroObjects() != other.GetUseTelriroObjects())
                return false;
            if (this.GetExportBimInfo() != other.GetExportBimInfo())
                return false;
            // With ignoreMeshOptions true, useFullUV and synchPort are skipped: two sets differing
            // only in synchPort, say 5000 and 5001, compare as equivalent, but with the default
            // false they do not.
            if (!ignoreMeshOptions)
            {
                if (this.UseFullUV != other.UseFullUV)
                    return false;
                if (this.GetSynchPort() != other.GetSynchPort())
                    return false;
            }
            // excludeMEP is checked last and outside the skip block, so it counts in both modes.
            return this.GetExcludeMEP() == other.GetExcludeMEP();
        }

        internal bool ExcludeSmallObjects
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.excludeSmallObjects;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.excludeSmallObjects = value;
			}
		}

		/// <summary>
		/// The threshold and several flags below use explicit Get/Set methods instead of
		/// properties; each simply reads or writes one field, like the property accessors.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal float GetSmallObjectThreshold()
        {
            return this.smallObjectThreshold;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetSmallObjectThreshold(float value)
        {
            this.smallObjectThreshold = value;
        }

        internal ExportSettings.ExportContentKind ExportContent
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.exportContent;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.exportContent = value;
			}
		}

        internal ExportSettings.TextureExportMode ExportTextures
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.exportTextures;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.exportTextures = value;
			}
		}

        internal ExportSettings.CollapseModeKind CollapseMode
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.collapseMode;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.collapseMode = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetIncludeLinkedFiles()
        {
            return this.includeLinkedFiles;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetIncludeLinkedFiles(bool value)
        {
            this.includeLinkedFiles = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetExportVegetation()
        {
            return this.exportVegetation;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetExportVegetation(bool value)
        {
            this.exportVegetation = value;
        }

        internal ExportSettings.ExportDetailLevel ExportDetail
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.exportDetail;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.exportDetail = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal ExportSettings.ExportOptionKind GetExportOption()
        {
            return this.exportOption;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetExportOption(ExportSettings.ExportOptionKind value)
        {
            this.exportOption = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetUseTelriroMaterials()
        {
            return this.useTelriroMaterials;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetUseTelriroMaterials(bool value)
        {
            this.useTelriroMaterials = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetUseTelriroObjects()
        {
            return this.useTelriroObjects;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetUseTelriroObjects(bool value)
        {
            this.useTelriroObjects = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetExportBimInfo()
        {
            return this.exportBimInfo;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetExportBimInfo(bool value)
        {
            this.exportBimInfo = value;
        }

        internal bool UseFullUV
        {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.useFullUV;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.useFullUV = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal int GetSynchPort()
        {
            return this.synchPort;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetSynchPort(int value)
        {
            this.synchPort = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetExcludeMEP()
        {
            return this.excludeMEP;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetExcludeMEP(bool value)
        {
            this.excludeMEP = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExportSettings()
        {
        }
    }
}
