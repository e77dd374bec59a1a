/*
 * Adds hover scaling to the base flag highlight. Awake records the RectTransform's starting scale,
 * UpScale sets the uniform selectionScale and DownScale restores the recorded scale.
 */
using UnityEngine;

namespace FlagEffect
{
    public class Fortification : Base
    {
        public float selectionScale = 1.26f;
        private Vector3 initialScale;
        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            initialScale = rectTransform.localScale;
        }

        public void UpScale()
        {
            // selectionScale is absolute, not a multiple of initialScale.
            rectTransform.localScale = new Vector3(selectionScale, selectionScale, selectionScale);
        }

        public void DownScale()
        {
            rectTransform.localScale = initialScale;
        }
    }
}
