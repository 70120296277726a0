// Stand-in for Canon's EDSDK (the camera maker's SDK, which cannot be had here): the SDK's constants
// as CameraControl and CameraControl.EDSDK.Wrapper name them, with the conversions of raw callback values. The numbers are this
// stand-in's own.
namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper
{
    public static class CanonNativeEnums
    {
        public enum PropertyType : uint
        {
            AeModeSelect = 1, IsoSpeed, Av, Tv, MeteringMode, ExposureCompensation, ImageQuality, SaveTo,
            Record, MovieStatus, EvfOutputDevice, Evfshutterbutton
        }

        public enum ObjectEvent : uint
        {
            All, VolumeInfoChanged, VolumeUpdateItems, FolderUpdateItems, DirItemCreated, DirItemRemoved,
            DirItemInfoChanged, DirItemContentChanged, DirItemRequestTransfer, DirItemRequestTransferDT,
            DirItemCancelTransferDT, VolumeAdded, VolumeRemoved
        }

        public enum PropertyEvent : uint { All, PropertyChanged }

        public enum StateEvent : uint { All, Shutdown }

        public enum Command : uint { PressShutterButton = 1 }

        public enum ShutterButtonParameter { CompletelyReleased = 0, NormalAutoFocus = 1, CompletelyNonrelease = 2 }

        /// <summary>Flags: 0 is live view off.</summary>
        public enum EvfOutputDevice : uint { TftLcd = 1, PC = 2 }

        public enum Recording : uint { Disable, Enable, MovieShootingIsUnderway, Starting, Stopping }

        public enum DestinationSave : uint { Camera = 1 }

        public enum EdsErrorCode : uint
        {
            Ok, InvalidHandle, InvalidParameter, PropertyUnavailable, NotSupported, DeviceBusy, ObjectNotReady,
            TakePictureAfNg
        }

        public enum ReturnValue : uint { Success = EdsErrorCode.Ok, ObjectNotReady = EdsErrorCode.ObjectNotReady }

        public static ObjectEvent ConvertObjectEvent(uint value) => (ObjectEvent)value;

        public static StateEvent ConvertStateEvent(uint value) => (StateEvent)value;

        public static PropertyType ConvertPropertyType(uint value) => (PropertyType)value;

        public static Recording ConvertRecording(uint value) => (Recording)value;

        public static ReturnValue ConvertReturnValue(uint value) => (ReturnValue)value;
    }
}
