/*
 * Hosts the camera preview as a fragment and owns the camera's lifetime. OnCreate builds the
 * Preview and chooses the back camera, and OnCreateView returns that Preview as the fragment's
 * view. OnResume opens the chosen camera and hands it to the Preview, and OnPause releases it
 * through CerrarCamara.
 */
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using Android.Content.PM;


namespace CydeVio.LectorDni
{
#pragma warning disable CS0618 // El tipo o el miembro están obsoletos
    public class CapturaFragment : Android.App.Fragment
#pragma warning restore CS0618 // El tipo o el miembro están obsoletos
    {
        // Usado para mostrar el preview de la cámara
        Preview mPreview;

        public Camera mCamera;
        int mNumberOfCameras;
        int mCameraCurrentlyLocked;

        // El ordinal en el array de cámaras que muestra la cámara por defecto
        int mDefaultCameraId;

        /// <summary>
        /// Must be called after OnCreate, because mPreview is created there and is null before it.
        /// </summary>
        public void SetOnStartPreview(EventHandler OnStartPreview)
        {
            mPreview.OnStartPreview = OnStartPreview;
        }

#pragma warning disable CS0618 // El tipo o el miembro están obsoletos
        [Obsolete]
        public override void OnCreate(Bundle savedInstanceState)
#pragma warning restore CS0618 // El tipo o el miembro están obsoletos
        {
            base.OnCreate(savedInstanceState);

            mPreview = new Preview(Activity);

            // Busco la cámara trasera
            mNumberOfCameras = Camera.NumberOfCameras;
            Camera.CameraInfo cameraInfo = new Camera.CameraInfo();
            // The loop does not stop at the first match, so with several back cameras the last one
            // wins. With none, mDefaultCameraId stays 0.
            for (int i = 0; i < mNumberOfCameras; i++)
            {
                Camera.GetCameraInfo(i, cameraInfo);
                if (cameraInfo.Facing == CameraFacing.Back)
                {
                    mDefaultCameraId = i;
                }
            }

            // Si hay más de una, entonces indicamos que queremos el menú de opciones
            SetHasOptionsMenu(mNumberOfCameras > 1);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        /// <summary>
        /// The same Preview built in OnCreate is returned each time, so it lives as long as the
        /// fragment.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return mPreview;
        }


        public override void OnResume()
        {
            base.OnResume();

            // Get the Camera instance as the activity achieves full user focus
            mCamera = Camera.Open(mDefaultCameraId);
            mCameraCurrentlyLocked = mDefaultCameraId;
            mPreview.SetCamera(mCamera);
        }

        public override void OnPause()
        {
            base.OnPause();
            CerrarCamara();
        }

        public void CerrarCamara()
        {
            // Because the Camera object is a shared resource, it's very
            // important to release it when the activity is paused.
            if (mCamera != null)
            {
                // The callback is cleared and the Preview detached before Release, so neither
                // keeps using a released camera. Setting mCamera to null makes any later call do
                // nothing.
                mCamera.SetPreviewCallback(null);

                mPreview.SetCamera(null);
                mCamera.Release();
                mCamera = null;
            }
        }

    }


}
