/*
 * Defines a scene element that, given a scene node, creates its base object as a 3D group object.
 */
namespace GroupObjectFactories {
using System.Runtime.CompilerServices;

internal class GroupObjectEntry : SceneExport.SceneElement {
    /// <summary>
    /// Passes all four arguments straight to the scene element base constructor unchanged.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal GroupObjectEntry(SceneExport.SceneExporter exporter, long guid, string name, string jsonData)
        : base(exporter, guid, name, jsonData) {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override DalnoRo.Framework.Gallelia.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Gallelia.C3DSceneNode node) {
        return node.Create3DGroupObject();
    }
}
}
