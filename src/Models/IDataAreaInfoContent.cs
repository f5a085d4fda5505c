/*
 * Members shared by VPicturesInformation and VPicturesInformation_Trash, so one thumbnail list can
 * show either.
 */
namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	// データ領域 (サムネイル一覧) の項目
	public interface IDataAreaInfoContent
	{
		int Id { get; }
		string CameraModel { get; set; }
		int? CaptureMode { get; set; }
		string ThumbnailPath { get; }
	}
}
