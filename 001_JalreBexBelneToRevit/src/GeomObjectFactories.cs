namespace GeomObjectFactories {
using System.Runtime.CompilerServices;

internal class GeomObjectEntry : SceneExport.SceneElement {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal GeomObjectEntry(SceneExport.SceneExporter exporter, long id, string name, string label)
        : base(exporter, id, name, label) {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override DalnoRo.Framework.Gallelia.C3DBaseObject CreateBaseObject(DalnoRo.Framework.Gallelia.C3DSceneNode a) {
        return a.Create3DGeomObject();
    }
}
}
