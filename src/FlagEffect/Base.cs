using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace FlagEffect
{
    /// <summary> Base class for modify mesh flag highlight </summary>
    [RequireComponent(typeof(Image))]
    public class Base : MonoBehaviour, IMeshModifier
    {
        /// <summary> Duration of color fade in and fade out </summary>
        public float colorSwitchTime = 0.75f;

        /// <summary> the flag image to apply effect to </summary>
        public Image flag;

        /// <summary>
        /// Cycle: Normal -&gt; ToColor (fade in) -&gt; Color (hold) -&gt; FromColor (fade out)
        /// -&gt; Normal.
        /// </summary>
        private enum FlagState
        {
            Normal,
            ToColor,
            FromColor,
            Color
        };

        /// <summary> current state of color animation </summary>
        private FlagState flagState;
        /// <summary> time before next color modification </summary>
        private float flagColorTime;

        /// <summary> Delay before next selection color </summary>
        public float selectionColorDelay = 0.005f;
        /// <summary> in range [0; 1] Maximum alpha of selection color </summary>
        [Range(0, 1)]public float selectionColorMaxAlpha = 0.5f;
        /// <summary> current alpha value of color </summary>
        private float currentAlpha;
        /// <summary> Maximum alpha of selection color </summary>
        private float flagMaxColorAlpha;
        /// <summary> applyed color </summary>
        public Color selectionColor = new Color(0.5019608f, 0f, 0f, 1f);
        /// <summary> alreeady calculated currnet color </summary>
        private Color currentColor = new Color(1f, 1f, 1f, 0f);
        /// <summary> array for tangent as Vector4 to apply color by ModifyMesh method</summary>
        private Vector4[] tangentsArray;
        /// <summary>
        /// Ignored while any animation is running. Starts a selection fade from zero alpha.
        /// </summary>
        public void HighlightFlag()
        {
            if (flagState == FlagState.Normal)
            {
                currentAlpha = 0;
                flagState = FlagState.ToColor;
                flagColorTime = selectionColorDelay;
                flagMaxColorAlpha = selectionColorMaxAlpha;
                currentColor = selectionColor;
            }
        }

        public void ModifyMesh(Mesh mesh)
        {
            int vertexCount = mesh.vertexCount;
            // Created once and reused on later mesh rebuilds.
            if (tangentsArray == null)
            {
                tangentsArray = new Vector4[vertexCount];
            }

            for (int i = 0; i < vertexCount; ++i)
            {
                tangentsArray[i] = currentColor;
            }

            mesh.tangents = tangentsArray;
        }
        

        public void ModifyMesh(VertexHelper vHelper)
        {
            // Every vertex gets the same color in its tangent channel, so the tint shows only with
            // a material that reads tangents.
            int vertexCount = vHelper.currentVertCount;

            UIVertex vertex = new UIVertex();
            for (int i = 0; i < vertexCount; ++i)
            {
                vHelper.PopulateUIVertex(ref vertex, i);
                vertex.tangent = currentColor;
                vHelper.SetUIVertex(vertex, i);
            }
        }

        /// <summary> Check other color animations </summary>
        /// <param name="colorTime">Back display time of color by ref if can apply color</param>
        /// <param name="maxColorAlpha">Back maximum alpha of color by ref if can apply color</param>
        /// <param name="color">Back color value by ref if can apply color</param>
        /// <returns>whether there is a color to apply</returns>
        protected virtual bool CheckNextAnimation(ref float colorTime, ref float maxColorAlpha, ref Color color)
        {
            // Polled every frame while Normal. An override returns true after filling in hold
            // time, peak alpha and color.
            return false;
        }

        [UsedImplicitly]
        protected void Update()
        {
            switch (flagState)
            {
                case FlagState.Normal:
                    // currentAlpha is already 0 whenever the state is Normal, so the fade starts
                    // from clear.
                    if (CheckNextAnimation(ref flagColorTime, ref flagMaxColorAlpha, ref currentColor))
                    {
                        flagState = FlagState.ToColor;
                        currentColor.a = 0;
                    }

                    break;
                case FlagState.ToColor:
                    // Alpha rises at 1 per colorSwitchTime, e.g. peak 0.5 with 0.75 s is reached
                    // after 0.375 s.
                    currentAlpha += RuntimeVars.deltaRealTime / colorSwitchTime;
                    if (currentAlpha >= flagMaxColorAlpha)
                    {
                        currentAlpha = flagMaxColorAlpha;
                        flagState = FlagState.Color;
                    }

                    currentColor.a = currentAlpha;
                    // Forces the Image to rebuild its mesh so ModifyMesh picks up the new alpha.
                    flag.SetVerticesDirty();
                    break;
                case FlagState.FromColor:
                    currentAlpha -= RuntimeVars.deltaRealTime / colorSwitchTime;
                    // Back to Normal, where the next poll may start another cycle right away.
                    if (currentAlpha < 0)
                    {
                        currentAlpha = 0;
                        flagState = FlagState.Normal;
                    }

                    currentColor.a = currentAlpha;
                    flag.SetVerticesDirty();
                    break;
                case FlagState.Color:
                    // Holds at peak alpha for flagColorTime with no mesh rebuild; 0.005 s for
                    // selection means the fade-out starts almost at once.
                    flagColorTime -= RuntimeVars.deltaRealTime;
                    if (flagColorTime <= 0)
                    {
                        flagState = FlagState.FromColor;
                    }

                    break;
            }
        }
    }
}
