/*
 * Takes photos on a Canon camera through the legacy SDK wrapper and gathers the downloaded files
 * into an image set. Each shot writes the save target and capacity, reads the current image
 * quality, stores a new ShootPhotosCommand in _activeCommand and then fires the shutter. The
 * camera's DownloadReady and PropertyChanged events feed that command: a FocusInfo change or a
 * download signals that the shutter has closed, and each download is added as a CameraImage.
 * ShootPhotos waits for the command and builds the set itself, while BeginShootPhotos hands the
 * command to the caller. An ImageQuality change is read back from the camera and raised as
 * ImageSetFormatChanged.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Base;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.API.Helper;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.EDSDK.LegacyWrapper.SDK;
using Valmetra.Photo3DStudio.CameraControl.Interfaces;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common;
using Serilog;

#endregion

namespace Valmetra.Photo3DStudio.CameraControl.LegacyCanon;

internal class CanonLegacyPhotoShootingProvider : CanonLegacyCameraApiComponentBase, IPhotoShootingProvider
{
    /// <summary>
    /// Fixed list of the formats on offer, built once in the constructor with one entry per
    /// ImageQuality value.
    /// </summary>
    private readonly ICameraImageSetFormat[] _availableImageSetFormats;
    /// <summary>
    /// Shared by the shooting methods and both camera event handlers, which route signals and
    /// downloads to whichever command it holds; each new shot replaces it.
    /// </summary>
    private ShootPhotosCommand _activeCommand;

    public CanonLegacyPhotoShootingProvider(Camera camera) : base(camera)
    {
        _availableImageSetFormats = new[]
        {
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.LargeJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.LargeJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MiddleJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MiddleJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SmallJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SmallJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.CRaw),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MRaw),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SCaw),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.CRAW_LargeJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.CRAW_LargeJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.CRAW_MiddleJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.CRAW_MiddleJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.CRAW_SmallJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.CRAW_SmallJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MRaw_LargeJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MRaw_LargeJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MRaw_MiddleJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MRaw_MiddleJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MRaw_SmallJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.MRaw_SmallJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SCAW_LargeJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SCAW_LargeJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SCAW_MiddleJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SCAW_MiddleJpegNormal),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SCAW_SmallJpegFine),
            CanonLegacyCameraImageSetFormat.GetFormat(ImageQuality.SCAW_SmallJpegNormal),
        };
        
        // The handlers stay attached from construction until Dispose removes the same two
        // delegates.
        camera.DownloadReady += CameraOnDownloadReady;
        camera.PropertyChanged += CameraOnPropertyChanged;
    }
    
    public event TypedEventHandler<IPhotoShootingProvider, ICameraImageSetFormat> ImageSetFormatChanged;
    
    public IEnumerable<ICameraImageSetFormat> AvailableImageSetFormats => _availableImageSetFormats;
    public CameraSaveMedia SaveMedia { get; set; }

    public void Dispose()
    {
        Camera.DownloadReady -= CameraOnDownloadReady;
        Camera.PropertyChanged -= CameraOnPropertyChanged;
        
        _activeCommand?.Dispose();
    }

    public async Task<CameraImageSet> ShootPhotos()
    {
        // Camera-only saving is rejected before any setting is written, so the camera is left
        // unchanged when this throws.
        if (SaveMedia == CameraSaveMedia.Camera)
        {
            throw new ArgumentException("CameraSaveMedia.Camera is not supported for Canon, please use Host or Both instead.");
        }
        
        // Any value other than the three listed falls back to saving on the host.
        SaveTo saveTo = SaveMedia switch
        {
            CameraSaveMedia.Host => SaveTo.Host,
            CameraSaveMedia.Camera => SaveTo.Camera,
            CameraSaveMedia.Both => SaveTo.Both,
            _ => SaveTo.Host,
        };

        // Each step is awaited in turn, so SaveTo is written before the capacity, and both are
        // written before the quality is read and the shutter fires.
        await Task.Run(() => Camera.SetSetting(PropertyID.SaveTo, (int)saveTo)).ConfigureAwait(false);
        await Task.Run(() => Camera.SetCapacity(4096, int.MaxValue)).ConfigureAwait(false);
        // The format read here is given to the command, so the image set carries the quality in
        // effect when the shot starts.
        var imageFormat = await GetImageSetFormat().ConfigureAwait(false);

        // The using block disposes the command when the set is returned or the wait throws, but
        // _activeCommand still refers to it afterwards.
        using (_activeCommand = new ShootPhotosCommand(imageFormat))
        {
            // The shutter fires only after _activeCommand is assigned, so downloads from this shot
            // reach this command rather than being dropped or going to an earlier one.
            Camera.TakePhotoShutterAsync();
            // Completes through the SignalShutterClosed and AddCameraImage calls that the event
            // handlers make.
            await _activeCommand.WaitFinishAsync().ConfigureAwait(false);
            
            return _activeCommand.CreateCameraImageSet();
        }
    }

    /// <summary>
    /// Same setup as ShootPhotos, but it returns the command without waiting; the handlers keep
    /// feeding it until the next shot replaces it, and the provider's Dispose disposes it if it is
    /// still active.
    /// </summary>
    public async Task<IShootPhotosCommand> BeginShootPhotos()
    {
        if (SaveMedia == CameraSaveMedia.Camera)
        {
            throw new ArgumentException("CameraSaveMedia.Camera is not supported for Canon, please use Host or Both instead.");
        }
        
        SaveTo saveTo = SaveMedia switch
        {
            CameraSaveMedia.Host => SaveTo.Host,
            CameraSaveMedia.Camera => SaveTo.Camera,
            CameraSaveMedia.Both => SaveTo.Both,
            _ => SaveTo.Host,
        };

        await Task.Run(() => Camera.SetSetting(PropertyID.SaveTo, (int)saveTo)).ConfigureAwait(false);
        await Task.Run(() => Camera.SetCapacity(4096, int.MaxValue)).ConfigureAwait(false);
        var imageFormat = await GetImageSetFormat().ConfigureAwait(false);

        _activeCommand = new ShootPhotosCommand(imageFormat);
        Camera.TakePhotoShutterAsync();
        
        return _activeCommand;
    }

    /// <summary>
    /// Autofocus is not offered by this provider; calling this always throws.
    /// </summary>
    public Task<TriggerAfResult> TriggerAf()
    {
        throw new NotSupportedException();
    }

    public Task SetImageSetFormat(ICameraImageSetFormat format)
    {
        // Only this class's formats carry an ImageQuality value; any other format is rejected
        // rather than mapped.
        if (format is CanonLegacyCameraImageSetFormat canonFormat)
        {
            var imageQuality = (int)canonFormat.ImageQuality;

            // No event is raised here; ImageSetFormatChanged follows only when the camera reports
            // an ImageQuality property change.
            return Camera.SetSettingAsync(PropertyID.ImageQuality, imageQuality);
        }
        else
        {
            throw new InvalidCameraPropertyValueException("Format should be of type \"CanonCameraImageSetFormat\"");
        }
    }

    public async Task<ICameraImageSetFormat> GetImageSetFormat()
    {
        var imageQuality = await Camera.GetInt32SettingAsync(PropertyID.ImageQuality).ConfigureAwait(false);
        
        return CanonLegacyCameraImageSetFormat.GetFormat((ImageQuality)imageQuality);
    }

    /// <summary>
    /// An async void handler, so the format read is wrapped in try/catch and failures are logged
    /// rather than escaping.
    /// </summary>
    private async void CameraOnPropertyChanged(Camera sender, PropertyEventID eventid, PropertyID propid, int parameter)
    {
        Log.Information("Camera property changed {CameraId} {EventId} {PropertyId} {Parameter}", sender.ID, eventid, propid, parameter);

        switch (propid)
        {
            case PropertyID.ImageQuality:
                try
                {
                    var imageSetFormat = await GetImageSetFormat().ConfigureAwait(false);
                    ImageSetFormatChanged?.Invoke(this, imageSetFormat);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to read image quality after change {CameraId}", sender.ID);
                }

                break;
            // A FocusInfo change counts as the shutter closing for the active command;
            // DownloadReady sends the same signal.
            case PropertyID.FocusInfo:
                _activeCommand?.SignalShutterClosed();
                
                break;
        }
    }
    
    /// <summary>
    /// This uses _activeCommand when it is set. A download with no shot started here is
    /// downloaded and not kept.
    /// </summary>
    private void CameraOnDownloadReady(Camera sender, DownloadInfo info)
    {
        // The signal is sent before the download so the command sees the shutter closed even when
        // no FocusInfo event came first.
        _activeCommand?.SignalShutterClosed();
        
        var stream = sender.DownloadFile(info);

        // RAW files are tagged as CR2 and every other file as JPEG.
        IImageFormat format = info.IsRAW ? RawImageFormat.CanonCR2 : GeneralImageFormat.Jpeg;
        if (_activeCommand == null)
        {
            return;
        }

        // This is overwritten on each download, so when a shot yields RAW plus JPEG, the last
        // file's name is the one kept.
        _activeCommand.ImageNameFromCamera = info.FileName;
        _activeCommand.AddCameraImage(new CameraImage(stream, format));
    }
}
