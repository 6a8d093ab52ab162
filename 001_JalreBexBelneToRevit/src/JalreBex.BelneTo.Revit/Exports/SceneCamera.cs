using DalnoRo.Framework.Gallelia;
using SceneExport;
using SceneExport2;

namespace TelriRo.CameraNodes
{
    internal class CameraNode : SceneElement
    {
        private bool _isVisible2;
        private float _scale;

        internal bool GetIsVisible2()
        {
            return _isVisible2;
        }

        internal void SetIsVisible2(bool value)
        {
            _isVisible2 = value;
        }

        internal float GetScale()
        {
            return _scale;
        }

        internal void SetScale(float value)
        {
            _scale = value;
        }

        internal CameraNode(SceneExporter exporter, long OutputResolutionX, string OutputFilePath, string GeometryFilePath)
            : base(exporter, OutputResolutionX, OutputFilePath, GeometryFilePath)
        {
        }

        protected override C3DBaseObject CreateBaseObject(C3DSceneNode pTelriroRevit)
        {
            return pTelriroRevit.Create3DCameraObject(GetIsVisible2());
        }
    }
}
