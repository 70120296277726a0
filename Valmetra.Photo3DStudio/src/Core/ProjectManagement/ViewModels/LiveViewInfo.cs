/*
 * Pairs a camera controller with a bitmap image in one immutable record.
 */
using System.Windows.Media.Imaging;
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;

public record LiveViewInfo(CameraController Camera, BitmapSource Image);
