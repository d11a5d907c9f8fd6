/*
 * Renders a layout object to a texture off-screen. SnapshotIt parents the layout under a fixed
 * anchor, fills it through Init and starts a coroutine. At the end of the frame, the coroutine
 * draws the booth camera into a temporary render texture sized from the layout, copies it into a
 * new Texture2D and hands that to the callback.
 */
using System.Collections;
using UnityEngine;

namespace SnapshotBooth
{
    public class SnapshotBooth : MonoBehaviour
    {
        public Camera BoothCamera;
        public Transform SnapshotObjectPosition;
        public SpriteRenderer DemoImage;
        public int PixelsPerUnit = 100;

        private Texture2D _snapshot;

        public Texture2D Snapshot
        {
            get { return _snapshot; }
            private set { _snapshot = value; }
        }

        public void SnapshotIt(ISnapshotable layout, System.Action<Texture2D> onComplete)
        {
            var layoutTransform = layout.GetTransform();
            // Zero local position, unit scale and identity rotation place the layout exactly at
            // the anchor, whatever transform it had before.
            layoutTransform.SetParent(SnapshotObjectPosition);
            layoutTransform.localPosition = Vector3.zero;
            layoutTransform.localScale = Vector3.one;
            layoutTransform.localRotation = Quaternion.identity;
            layout.Init();
            StartCoroutine(MakeSnapshot(layout, onComplete));
        }

        private IEnumerator MakeSnapshot(ISnapshotable layout, System.Action<Texture2D> onComplete = null)
        {
            int width = layout.GetSnapshotWidth();
            int height = layout.GetSnapshotHeight();
            
            RenderTexture renderTexture = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear, 1);
            Texture2D snapshotTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);

            BoothCamera.targetTexture = renderTexture;
            BoothCamera.aspect = ((float) width / height);
            // Orthographic size is half the view height in world units. For a 512-pixel-tall
            // layout at 100 pixels per unit this is 2.56, so one texture pixel matches one sprite
            // pixel.
            BoothCamera.orthographicSize = height / (2f * PixelsPerUnit);
            BoothCamera.enabled = true;

            yield return new WaitForEndOfFrame();

            // ReadPixels copies from the active render texture, so this must be set before
            // rendering and reading.
            RenderTexture.active = renderTexture;
            BoothCamera.Render();
            var textureRect = new Rect(0, 0, width, height);
            snapshotTexture.ReadPixels(textureRect, 0, 0);
            snapshotTexture.Apply();

            Snapshot = snapshotTexture;

            BoothCamera.enabled = false;
            BoothCamera.targetTexture = null;
            RenderTexture.active = null;
            RenderTexture.ReleaseTemporary(renderTexture);

            if (onComplete != null)
            {
                onComplete(Snapshot);
            }
        }
    }
}
