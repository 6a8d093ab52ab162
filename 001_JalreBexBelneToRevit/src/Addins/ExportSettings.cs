using System.Runtime.CompilerServices;

namespace JalreBex.BelneTo.Revit
{
    public partial class ExportSettings
    {
        private bool excludeSmallObjects;
        private float smallObjectThreshold;
        private ExportSettings.ExportContentKind exportContent;
        private ExportSettings.TextureExportMode exportTextures;
        private ExportSettings.CollapseModeKind collapseMode;
        private bool includeMaterials;
        private bool includeLinks;
        private ExportSettings.ExportDetailLevel exportDetail;
        private ExportSettings.ExportOptionKind exportOption;
        private bool includeLights;
        private bool optionFlag;
        private bool flattenHierarchy;
        private bool useFullUV;
        private int meshPrecision;
        private bool includeMetadata;

        internal enum ExportContentKind { Model, SelectedOnly }
        internal enum TextureExportMode { Export, Standard, None }
        internal enum CollapseModeKind { ByElement, ByFamily, ByMaterial, None, ByGroup, ByGroupHierarchy }
        internal enum ExportDetailLevel { Low, Medium, High }
        internal enum ExportOptionKind { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal object CloneSettings()
        {
            return this.MemberwiseClone();
        }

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
            if (this.GetIncludeMaterials() != other.GetIncludeMaterials())
                return false;
            if (this.GetIncludeLinks() != other.GetIncludeLinks())
                return false;
            if (this.ExportDetail != other.ExportDetail)
                return false;
            if (this.GetExportOption() != other.GetExportOption())
                return false;
            if (this.GetIncludeLights() != other.GetIncludeLights())
                return false;
            if (this.GetOptionFlag() != other.GetOptionFlag())
                return false;
            if (this.GetFlattenHierarchy() != other.GetFlattenHierarchy())
                return false;
            if (!ignoreMeshOptions)
            {
                if (this.UseFullUV != other.UseFullUV)
                    return false;
                if (this.GetMeshPrecision() != other.GetMeshPrecision())
                    return false;
            }
            return this.GetIncludeMetadata() == other.GetIncludeMetadata();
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
		internal bool GetIncludeMaterials()
        {
            return this.includeMaterials;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetIncludeMaterials(bool value)
        {
            this.includeMaterials = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetIncludeLinks()
        {
            return this.includeLinks;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetIncludeLinks(bool value)
        {
            this.includeLinks = value;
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
		internal bool GetIncludeLights()
        {
            return this.includeLights;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetIncludeLights(bool value)
        {
            this.includeLights = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetOptionFlag()
        {
            return this.optionFlag;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetOptionFlag(bool value)
        {
            this.optionFlag = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetFlattenHierarchy()
        {
            return this.flattenHierarchy;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetFlattenHierarchy(bool value)
        {
            this.flattenHierarchy = value;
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
		internal int GetMeshPrecision()
        {
            return this.meshPrecision;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetMeshPrecision(int value)
        {
            this.meshPrecision = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal bool GetIncludeMetadata()
        {
            return this.includeMetadata;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		internal void SetIncludeMetadata(bool value)
        {
            this.includeMetadata = value;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExportSettings()
        {
        }
    }
}
