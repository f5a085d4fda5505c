/*
 * Shows a printer name and an include-description checkbox, then records which button closed the
 * window. The clicked button's Name is parsed into PrintMessageBoxWindowResult, and Result keeps
 * CANCEL if the window closes another way.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DORDARIO.DzIMAGE.DzImageViewer
{
	/// <summary>
	/// 印刷の操作を選択する
	/// </summary>
	public partial class PrintMessageBoxWindow : Window
	{
#region プロパティ
		/// <summary>
		/// プリンタ名
		/// </summary>
		public string PrinterName { set { this.textBlock_Printer.Text = value; } }
		/// <summary>
		/// 説明を含めるかどうか
		/// </summary>
		public bool IncludeDescription { 
			get { 
				// IsChecked is nullable, so an indeterminate (null) state reads as false.
				return this.cbIncludeDescription.IsChecked == true; 
			} 
			set { 
				this.cbIncludeDescription.IsChecked = value; 
			} 
		}
#endregion

#region 操作結果
		/// <summary>
		/// 操作結果を保持する
		/// </summary>
		public PrintMessageBoxWindowResult Result { get; private set; } = PrintMessageBoxWindowResult.CANCEL;
#endregion

		public PrintMessageBoxWindow()
		{
			// 初期化
			InitializeComponent();
		}

		/// <summary>
		/// A sender whose Name matches no enum member makes Enum.Parse throw.
		/// </summary>
		private void button_Click(object sender, RoutedEventArgs e)
		{
			// 結果を格納
			this.Result = (PrintMessageBoxWindowResult)Enum.Parse(typeof(PrintMessageBoxWindowResult), ((Button)sender).Name);
			// ウィンドウを閉じる
			this.Close();
		}
	}


	public enum PrintMessageBoxWindowResult
	{
		PRINT,
		PREVIEW,
		SETTING,
		CANCEL,
	}
}
