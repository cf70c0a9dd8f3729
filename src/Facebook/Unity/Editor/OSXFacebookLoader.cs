/*
 * Supplies the macOS Facebook loader's game object: a scene component fetched or added on demand,
 * with a new OSXFacebook instance attached on every read of FBGameObject.
 */
namespace Facebook.Unity.Editor
{
    using UnityEngine;

    internal class OSXFacebookLoader : FB.CompiledFacebookLoader
    {
        public OSXFacebookLoader()
        {
        }

        protected override FacebookGameObject FBGameObject
        {
            get
            {
                OSXFacebookGameObject component = ComponentFactory.GetComponent<OSXFacebookGameObject>(ComponentFactory.IfNotExist.AddNew);
                component.Facebook = new OSXFacebook();
                return component;
            }
        }
    }
}
