/*
 * Shows the live camera picture in a view group that wraps one SurfaceView. SetCamera takes the
 * camera from CapturaFragment, applies flash, focus and orientation from Captura.SelDniItem and
 * requests layout. OnMeasure then picks a preview size around height 1080 and a picture size near
 * 1920x1080. SurfaceCreated binds the camera to the surface, SurfaceChanged writes both sizes into
 * the camera parameters and starts the preview, and SurfaceDestroyed stops it. OnLayout stretches
 * the SurfaceView to the preview's aspect ratio and, for zoomed items, pushes its edges past the
 * view's bounds.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Hardware;
using Android.Util;
using Android.Views;

using Java.IO;

namespace CydeVio.LectorDni
{
    class Preview : ViewGroup, ISurfaceHolderCallback
    {
        const string TAG = "Preview";

        SurfaceView mSurfaceView;
        ISurfaceHolder mHolder;
        Android.Hardware.Camera.Size mPreviewSize;
        Android.Hardware.Camera.Size mPictureSize;
        IList<Android.Hardware.Camera.Size> mSupportedPreviewSizes;

        IList<Android.Hardware.Camera.Size> mSupportedPictureSizes;

        Android.Hardware.Camera mCamera;
        /// <summary>
        /// Raised from SurfaceChanged with the camera as sender, after the sizes are set and just
        /// before StartPreview.
        /// </summary>
        public EventHandler OnStartPreview;

        internal Preview(Context context)
            : base(context)
        {
            mSurfaceView = new SurfaceView(context);
            AddView(mSurfaceView);

            // Install a SurfaceHolder.Callback so we get notified when the
            // underlying surface is created and destroyed.
            mHolder = mSurfaceView.Holder;
            mHolder.AddCallback(this);
            // Older Android versions required PushBuffers for a camera preview surface; newer ones
            // ignore it.
            mHolder.SetType(Android.Views.SurfaceType.PushBuffers);
        }
        /// <summary>
        /// Passing null only drops the camera reference; the size lists read from the previous
        /// camera stay in place.
        /// </summary>
        public void SetCamera(Android.Hardware.Camera camera)
        {
            mCamera = camera;
            if (mCamera != null)
            {
                Android.Hardware.Camera.Parameters parameters = mCamera.GetParameters();
                mSupportedPreviewSizes = parameters.SupportedPreviewSizes;
                mSupportedPictureSizes = parameters.SupportedPictureSizes;
                // Flash is set to auto only when the selected item asks for flash and the camera
                // lists auto; otherwise the camera's current flash mode is kept. A camera without
                // flash lists no modes at all.
                if (Captura.SelDniItem.Flash && parameters.SupportedFlashModes != null && parameters.SupportedFlashModes.Contains("auto"))
                {
                    parameters.FlashMode = "auto";
                }
                // Continuous-picture focus is preferred and auto focus is the fallback. If neither
                // is listed, the focus mode is left as it was.
                if (parameters.SupportedFocusModes.Contains("continuous-picture"))
                {
                    parameters.FocusMode = "continuous-picture";
                    // En el htc one simpre zoomea a sí mismo si usamos foco continuo
                    // pero parece que se develve a su estado inicial cuando sacamos la foto
                    if (parameters.MaxNumFocusAreas > 0)
                    {
                        parameters.FocusAreas = null;
                    }
                }
                else if (parameters.SupportedFocusModes.Contains("auto"))
                {
                    parameters.FocusMode = "auto";
                }
                // Layout is requested before the parameters are applied, so the next OnMeasure
                // chooses sizes from this camera's lists.
                RequestLayout();
                if (!Captura.SelDniItem.Apaisado)
                {
                    // Portrait items rotate the displayed preview 90 degrees; landscape items keep
                    // the camera's default orientation.
                    mCamera.SetDisplayOrientation(90);
                }
                // Changes made to the parameters object reach the camera only through this call.
                mCamera.SetParameters(parameters);
            }
        }

        public void SwitchCamera(Android.Hardware.Camera camera)
        {
            // The layout requested by SetCamera has not run yet, so the sizes applied below are
            // chosen here from the new camera's lists, as OnMeasure does.
            SetCamera(camera);
            mPreviewSize = GetOptimalPreviewSize(mSupportedPreviewSizes, 1080);
            mPictureSize = GetOptimalPreviewSize(mSupportedPictureSizes, 1920, 1080);
            try
            {
                // Rebinds the surface directly, since SurfaceCreated does not fire again for a
                // surface that already exists.
                camera.SetPreviewDisplay(mHolder);
            }
            catch (IOException exception)
            {
                Log.Error(TAG, "IOException caused by setPreviewDisplay()", exception);
            }
            Android.Hardware.Camera.Parameters parameters = camera.GetParameters();
            parameters.SetPreviewSize(mPreviewSize.Width, mPreviewSize.Height);
            parameters.SetPictureSize(mPictureSize.Width, mPictureSize.Height);
            RequestLayout();
            camera.SetParameters(parameters);
        }
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // We purposely disregard child measurements and act as a
            // wrapper to a SurfaceView centering the Camera picture.
            int width = ResolveSize(SuggestedMinimumWidth, widthMeasureSpec);
            int height = ResolveSize(SuggestedMinimumHeight, heightMeasureSpec);
            // The view takes whatever its parent allows. Sizes are chosen here because the
            // supported lists only arrive with SetCamera.
            SetMeasuredDimension(width, height);
            if (mSupportedPreviewSizes != null && mCamera != null)
            {

                // Preview size: a supported size exactly 1080 high, otherwise the tallest one
                // below 1080, otherwise the first listed.
                mPreviewSize = GetOptimalPreviewSize(mSupportedPreviewSizes, 1080);
            }
            // This runs even without a camera. With no picture sizes the result is null, which
            // makes SurfaceChanged return early.
            mPictureSize = GetOptimalPreviewSize(mSupportedPictureSizes, 1920, 1080);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Only changed bounds trigger a relayout of the child.
            if (changed && ChildCount > 0)
            {
                View child = GetChildAt(0);
                int width = r - l;
                int height = b - t;
                int previewWidth = width;
                int previewHeight = height;

                if (mPreviewSize != null)
                {
                    previewWidth = mPreviewSize.Width;
                    previewHeight = mPreviewSize.Height;
                }
                // Camera sizes are landscape width by height. Landscape example: a 1920x1080
                // preview in a view 1080 high gives factor 1.777 and width about 1920.
                if (Captura.SelDniItem.Apaisado)
                {
                    decimal factor = (decimal)previewWidth / previewHeight;

                    width = (int)(height * factor);
                }
                else
                {
                    // Portrait uses the inverse ratio because the preview is rotated. Example: a
                    // 1920x1080 preview in a view 1080 wide gives factor 0.5625 and height 1080 /
                    // 0.5625 = 1920.
                    decimal factor = (decimal)previewHeight / previewWidth;

                    height = (int)(width / factor);
                }
                int w = 0;
                int h = 0;
                // For zoomed items, w and h are the preview size minus the preview size divided by
                // Captura.MargenesCam. The child is extended by that amount on every side.
                if (Captura.SelDniItem.Zoonado)
                {
                    w = previewWidth - Convert.ToInt32(previewWidth / Captura.MargenesCam);
                    h = previewHeight - Convert.ToInt32(previewHeight / Captura.MargenesCam);
                }
                // ViewGroup clips children to its bounds by default, so the extended edges are cut
                // off and the middle of the larger surface stays visible.
                child.Layout(-w, -h, width + w, height + h);
            }
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // The Surface has been created, acquire the camera and tell it where
            // to draw.
            try
            {
                // Binds only if a camera is already set; otherwise the surface stays unbound here.
                if (mCamera != null)
                {
                    mCamera.SetPreviewDisplay(holder);
                }
            }
            catch (IOException exception)
            {
                Log.Error(TAG, "IOException caused by setPreviewDisplay()", exception);
            }
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // Surface will be destroyed when we return, so stop the preview.
            if (mCamera != null)
            {
                // Only stops the preview; the camera is released in CapturaFragment.CerrarCamara.
                mCamera.StopPreview();
            }
        }
        /// <summary>
        /// Calcula el mejor tamaño para la camara basandonos en la pantalla y en el listado que nos ofrece la camara
        /// </summary>
        /// <param name="sizes">Listado de tamaños que nos ofrece la camara</param>
        /// <param name="h">Alto de la pantalla del dispositivo</param>
        /// <returns>El tamaño adecuado</returns>
        private Android.Hardware.Camera.Size GetOptimalPreviewSize(IList<Android.Hardware.Camera.Size> sizes, int h)
        {
            if (sizes == null)
            {
                return null;
            }
            Android.Hardware.Camera.Size optimalSize = null;
            // Example: with heights 720, 960 and 1440 and h = 1080, nothing matches exactly and
            // the second loop picks 960. With only 1440 and 2160, nothing is below 1080 and the
            // first listed size is returned.
            foreach (Android.Hardware.Camera.Size size in sizes)
            {
                if (size.Height == h)
                {
                    optimalSize = size;
                    break;
                }
            }
            int Up = 0;
            if (optimalSize == null)
            {
                foreach (Android.Hardware.Camera.Size size in sizes)
                {
                    if (size.Height < h && size.Height > Up)
                    {
                        optimalSize = size;
                        Up = size.Height;
                    }
                }
            }
            if (optimalSize == null && sizes.Count > 0)
            {
                optimalSize = sizes[0];
            }
            return optimalSize;
        }
        private Android.Hardware.Camera.Size GetOptimalPreviewSize(IList<Android.Hardware.Camera.Size> sizes)
        {
            if (sizes == null)
            {
                return null;
            }
            Android.Hardware.Camera.Size optimalSize = null;
            double useArea = 0;
            // Keeps the size with the largest area; on equal areas the first listed wins, and an
            // empty list gives null.
            foreach (Android.Hardware.Camera.Size size in sizes)
            {
                if (useArea < (size.Width * size.Height))
                {

                    optimalSize = size;
                    useArea = size.Width * size.Height;
                }
            }
            return optimalSize;
        }
        private Android.Hardware.Camera.Size GetOptimalPreviewSize(IList<Android.Hardware.Camera.Size> sizes, int w, int h)
        {
            double ASPECT_TOLERANCE = 0.1;
            double targetRatio = (double)w / h;
            if (sizes == null) return null;

            Android.Hardware.Camera.Size optimalSize = null;
            double minDiff = Double.MaxValue;

            int targetHeight = h;

            // Example: target 1920x1080 gives ratio 1.78. A 4:3 size (1.33) is outside the 0.1
            // tolerance and skipped, and among 16:9 sizes the height closest to 1080 wins, the
            // first listed on ties.
            foreach (Android.Hardware.Camera.Size size in sizes)
            {
                double ratio = (double)size.Width / size.Height;
                if (Math.Abs(ratio - targetRatio) > ASPECT_TOLERANCE) continue;
                if (Math.Abs(size.Height - targetHeight) < minDiff)
                {
                    optimalSize = size;
                    minDiff = Math.Abs(size.Height - targetHeight);
                }
            }

            // The fallback ignores shape and takes the nearest height. The result stays null only
            // for an empty list.
            if (optimalSize == null)
            {
                // No existe, probamos solo por altura
                minDiff = Double.MaxValue;
                foreach (Android.Hardware.Camera.Size size in sizes)
                {
                    if (Math.Abs(size.Height - targetHeight) < minDiff)
                    {
                        optimalSize = size;
                        minDiff = Math.Abs(size.Height - targetHeight);
                    }
                }
            }
            return optimalSize;
        }


        /// <summary>
        /// Android calls this after SurfaceCreated and again on every size or format change, so the
        /// preview is stopped, the sizes reapplied and the preview restarted each time. The
        /// surface's own w and h are not used.
        /// </summary>
        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int w, int h)
        {
            // Now that the size is known, set up the camera parameters and begin
            // the preview.
            if (mCamera == null || mPictureSize == null)
            {
                return;
            }
            // The preview size can only change while the preview is stopped.
            mCamera.StopPreview();
            Android.Hardware.Camera.Parameters parameters = mCamera.GetParameters();

            // mPreviewSize must be set by now; it stays null if OnMeasure ran without a camera or
            // without preview sizes.
            parameters.SetPreviewSize(mPreviewSize.Width, mPreviewSize.Height);
            parameters.SetPictureSize(mPictureSize.Width, mPictureSize.Height);
            RequestLayout();
            mCamera.SetParameters(parameters);
            if (OnStartPreview != null)
            {
                // Listeners get the camera before the preview starts, so they can still change its
                // settings.
                OnStartPreview(mCamera, new EventArgs());
            }
            mCamera.StartPreview();
        }
    }
}
