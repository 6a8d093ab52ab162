/*
 * Scene element whose base object is a dummy object made by the scene node passed in; the static
 * Instance field, read by HasNoInstance and GetInstance, holds a shared factory.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DalnoRo.Framework.Gallelia;
using System.Windows.Forms;
using SceneExport;

namespace DummyObjects
{
    internal class DummyObjectFactory : SceneElement
    {
        /// <summary>
        /// HasNoInstance is true while this is null.
        /// </summary>
        internal static DummyObjectFactory Instance;
        
        internal DummyObjectFactory(FactoryContext context, long elementId, string name, string uniqueName) : base(context, elementId, name, uniqueName)
        {
        }

        protected override C3DBaseObject CreateBaseObject(C3DSceneNode pForceSceneNode)
        {
            return pForceSceneNode.Create3DDummyObject();
        }

        internal static bool HasNoInstance()
        {
            return Instance == null;
        }

        internal static DummyObjectFactory GetInstance()
        {
            return Instance;
        }
    }
}
