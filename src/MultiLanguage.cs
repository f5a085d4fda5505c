using System.Runtime.InteropServices;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
    // MLang の CMultiLanguage (Windows の COM クラス)。文字コード判定に使う
    [ComImport, Guid("275C23E2-3747-11D0-9FEA-00AA003F8646")]
    class MultiLanguage
    {
    }
}
