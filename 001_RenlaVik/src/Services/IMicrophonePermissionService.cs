/*
 * Declares a microphone permission request with a bool completion callback, plus an open call.
 */
using System;

namespace RenlaVik.Services
{
    public interface IMicrophonePermissionService
    {
        void RequestMicrophonePermissionAsync(Action<bool> completion);

        void OpenMicrophonePermissionAsync();
    }
}
