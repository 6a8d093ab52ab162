/*
 * Scene element for a camera that keeps an active flag and a scale alongside the base element
 * data. When the base class asks for its scene object, it creates a 3D camera object from the
 * active flag.
 */
using DalnoRo.Framework.Gallelia;
using SceneExport;

namespace TelriRo.CameraNodes
{
    internal class CameraNode : SceneElement
    {
        private bool _isActive;
        /// <summary>
        /// Only stored and returned here; the scale plays no part in creating the camera object.
        /// </summary>
        private float _scale;

        internal bool GetIsActive()
        {
            return _isActive;
        }

        internal void SetIsActive(bool value)
        {
            _isActive = value;
        }

        internal float GetScale()
        {
            return _scale;
        }

        internal void SetScale(float value)
        {
            _scale = value;
        }

        internal CameraNode(SceneExporter exporter, long guid, string name, string jsonData)
            : base(exporter, guid, name, jsonData)
        {
        }

        /// <summary>
        /// Reads the active flag at creation time, so it must be set before the base class builds
        /// the object.
        /// </summary>
        protected override C3DBaseObject CreateBaseObject(C3DSceneNode node)
        {
            return node.Create3DCameraObject(GetIsActive());
        }
    }
}
