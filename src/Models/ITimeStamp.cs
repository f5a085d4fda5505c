/*
 * Requires both timestamps to be settable, so shared code can fill them.
 */
using System;

namespace DORDARIO.DzIMAGE.DzImageViewer.Models
{
	// 作成・更新日時を LinqDBAccess が設定するエンティティ
	public interface ITimeStamp
	{
		DateTime CreatedAt { get; set; }
		DateTime UpdatedAt { get; set; }
	}
}
