using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelbeTro.Controls
{
	/// <summary>
	/// ccInfoTextBox
	/// </summary>
	public class ccInfoTextBox : TextBox
	{
		#region Private Member Variables

		private Brush _trueBrush;
		private FontStyle _trueFontStyle;

		#endregion

        #region Конструктор

        /// <summary>
		/// Конструктор
		/// </summary>
		public ccInfoTextBox()
		{
			// Foreground and FontStyle are captured on Loaded, after styles have applied, so
			// restoring uses the styled values.
			this.Loaded += new RoutedEventHandler(ccInfoTextBox_Loaded);
		}

        #endregion

        #region Private Member Methods

		private void ccInfoTextBox_Loaded(object sender, RoutedEventArgs e)
		{			
			this._trueBrush = this.Foreground;
			this._trueFontStyle = this.FontStyle;
			this.ShowInfo(true);	
		}


		/// <summary>
		/// Вызывается при получении фокуса ввода
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			this.ShowInfo(false);			
		}


		/// <summary>
		/// Вызывается при потере фокуса ввода
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnLostFocus(RoutedEventArgs e)
		{
			base.OnLostFocus(e);
			this.ShowInfo(true);
		}

		/// <summary>
		/// Переопределения события изменения текста
		/// </summary>
		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			base.OnTextChanged(e);
			// While the hint is shown Text equals InfoText; that is recorded as empty so the hint
			// never counts as user input.
			this._trueText = (this.Text == this.InfoText ? string.Empty : this.Text);
		}

		/// <summary>
		/// Отображение текста по умолчанию
		/// </summary>
		/// <param name="isShow">отображать текст по умолчанию и отображать ли</param>
		private void ShowInfo(bool isShow)
		{			
			 
			//проверяем сначало есть ли введенный текст, также проверяем что это не просто пробелы
			if ((this.Text.Trim() != string.Empty) && (this.Text != this.InfoText))
				return;

			// Reached only when the text is blank, whitespace, or the hint itself.
			if(isShow)
			{
				this.Text = this.InfoText;
				this.FontStyle = FontStyles.Italic;
				this.Foreground = InfoTextBrush;
			}
			else
			{
				this.Text = this._trueText;
				this.FontStyle = this._trueFontStyle;
				this.Foreground = this._trueBrush;

			}
		}

		#endregion

		#region properties

		public string InfoText
		{
			get { return (string)GetValue(InfoTextProperty); }
			set { SetValue(InfoTextProperty, value); }
		}



		public Brush InfoTextBrush
		{
			get { return (Brush)GetValue(InfoTextBrushProperty); }
			set { SetValue(InfoTextBrushProperty, value); }
		}


		#endregion

		#region DependencyProperties

		public static readonly DependencyProperty InfoTextProperty =
					DependencyProperty.Register(
					"InfoText",
					typeof(string),
					typeof(ccInfoTextBox),
					new UIPropertyMetadata(string.Empty));

		public static readonly DependencyProperty InfoTextBrushProperty =
							DependencyProperty.Register(
							"InfoTextBrush",
							typeof(Brush),
							typeof(ccInfoTextBox),
							new UIPropertyMetadata(Brushes.Gray));

		private string _trueText = string.Empty;

		#endregion
	}
}
