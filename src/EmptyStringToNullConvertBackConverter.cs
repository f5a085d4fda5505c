using System.Windows;
using System.Windows.Controls;

using DORDARIO.DzIMAGE.DzImageViewer.Models;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    /// <summary>
    /// 空文字をNULLに変換
    /// </summary>
    public class EmptyStringToNullConvertBackConverter : ModelUtils.EmptyStringToNullConvertBackConverter
    {
    }
}
