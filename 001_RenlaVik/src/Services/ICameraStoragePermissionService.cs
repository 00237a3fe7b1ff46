/*
 * Declares camera, storage and gallery permission requests, each reporting a bool through a
 * completion callback, plus calls to open the camera and storage permissions.
 */
using System;
namespace RenlaVik.Services
{
    public interface ICameraStoragePermissionService
    {
        void RequestCameraPermissionAsync(Action<bool> completion);
        void RequestStoragePermissionAsync(Action<bool> completion);

        void RequestGalleryPermissionAsync(Action<bool> completion);

        void OpenCameraPermissionAsync();
        void OpenStoragePermissionAsync();
    }
}
