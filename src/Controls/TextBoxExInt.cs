/*
 * Integer entry box: it colours its text by sign and turns the text into an int. An empty box or a
 * lone minus sign reads as 0 in GetValue, but IsValid and GetValueOrThrow treat it as invalid.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using XmlWin;

namespace XmlWin.Controls
{
	/// <summary>
	/// Text box that accepts integer values.
	/// </summary>
	public class TextBoxExInt : TextBoxEx, IControl
	{

		public bool ColorApply
		{
			get { return _ApplyColors; }
			set { _ApplyColors = value; }
		}
		public Color ColorPositive = Color.Black;
		public Color ColorNegative = Color.Red;

		private bool _ApplyColors = true;

		public TextBoxExInt()
		{
			// The pattern allows one leading minus and digits only; with MaxLength 8 the largest
			// text, "99999999", still fits in an int.
			RegEx = @"^-?[0-9]*$";
			MaxLength = 8;
			TextChanged += TextBoxExInt_TextChanged;
		}

		private void TextBoxExInt_TextChanged(object sender, EventArgs e)
		{
			if (_ApplyColors)
			{
				// Only the first character decides the colour, so "-5" gets ColorNegative while ""
				// and "5" get ColorPositive.
				if (this.Text.Length > 0 && this.Text[0] == '-')
				{
					this.ForeColor = ColorNegative;
				}
				else
				{
					this.ForeColor = ColorPositive;
				}
			}
		}

		public int GetValue()
		{
			// Half-typed input ("" or "-") returns 0 instead of reaching Convert.ToInt32.
			if (this.Text.Length == 0)
			{
				return 0;
			}
			else if (this.Text.Length == 1)
			{
				if (this.Text[0] == '-')
				{
					return 0;
				}
			}
			return Convert.ToInt32(this.Text);
		}
		public bool IsValid()
		{
			if (this.Text.Length == 0)
			{
				return false;
			}
			else if (this.Text.Length == 1)
			{
				if (this.Text[0] == '-')
				{
					return false;
				}
			}
			return true;
		}
		public int GetValueOrThrow()
		{
			if (IsValid())
			{
				return Convert.ToInt32(this.Text);
			}
			else
			{
				throw new FormatException();
			}
		}
		
		public new object Value
		{
			get
			{
				// In the designer no parsing is done and null is returned.
				if (DesignMode) return null; else return GetValue();
			}
			set
			{
				// Updating is put back to its earlier value in finally, even if setting Text
				// throws; a null value leaves the text unchanged.
				bool upd = Updating;
				Updating = true;
				try
				{
					if (value != null)
					{
						this.Text = value.ToString();
					}
				}
				finally
				{
					Updating = upd;
				}
			}
		}
		bool IControl.Modified { get => Modified; set => Modified = value; }
	}
}
