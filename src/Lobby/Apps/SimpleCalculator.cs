/*
 * Runs a calculator window where on-screen buttons and typed characters both build an input string
 * that "=" evaluates with DataTable.Compute. The three string fields hold shared state that every
 * render reads: pending input, the last result and an error text. The constructor subscribes to
 * the global TextInput event, and Close or OnSceneEnd must remove that handler again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;
using static Celeste.Mod.CrossoverCollab.Lobby.Framework;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.CrossoverCollab.Lobby.Apps
{
	public class SimpleCalculator : LobbyApp
	{
		private List<Button> buttons;
		/// <summary>
		/// Both button presses and typed characters stop appending once this length is reached, and
		/// further characters are dropped without notice.
		/// </summary>
		private const int MaxInputLength = 26; // Maximum characters allowed in the input field
		private string currentInput = ""; // Current input value
		private string lastResult = ""; // Last displayed result
		private string errorMessage = ""; // Stores error messages to display in the result panel

		public SimpleCalculator(Lobby lobby, Rectangle? windowDimensions = null) : base(lobby, windowDimensions)
		{
			WindowTitle = "Calculator";
			WindowIcon = Framework.GetTexture("icons/calculator");
			MinimumSize = new Point(160, 200);

			WindowDimensions = windowDimensions ?? new Rectangle(4, 4, 180, 240);

			// The button layout reads WindowDimensions, so it has to be built after that property
			// is assigned.
			LoadButtons();

			CanResize = false;

			TextInput.OnInput += onInput;
		}

		public override void Close()
		{
			TextInput.OnInput -= onInput;
			base.Close();
		}

		public override void OnSceneEnd()
		{
			TextInput.OnInput -= onInput;
		}

		public override void InnerRender(Rectangle innerDimensions)
		{
			// Background
			Draw.Rect(innerDimensions, Color98.LightGray);

			// Result panel
			Rectangle resultPanel = new Rectangle(innerDimensions.X + 4, innerDimensions.Y + 4, innerDimensions.Width - 8, 40);
			Draw.Rect(resultPanel, Color98.DarkGray);
			// An error hides everything else; with both a result and pending input, both are
			// shown, e.g. lastResult "12" and input "+3" display as "12 +3".
			string displayText = errorMessage != "" ? errorMessage : (currentInput != "" && lastResult != "" ? lastResult + " " + currentInput : (currentInput != "" ? currentInput : lastResult));
			Font2.Draw(displayText, new Point(resultPanel.X + 6, resultPanel.Y + 10), Color98.Black);

			// Buttons
			foreach (var button in buttons)
			{
				button.Render(innerDimensions);
			}

			// Input deletion watch
			if (Selected && MInput.Keyboard.Pressed(Keys.Delete))
			{
				if (currentInput.Length > 0)
					currentInput = currentInput.Substring(0, currentInput.Length - 1);
			}

			base.InnerRender(innerDimensions);
		}

		private void LoadButtons()
		{
			buttons = new List<Button>();

			string[] labels = { "7", "8", "9", "/", "4", "5", "6", "*", "1", "2", "3", "-", "0", "C", "=", "+" };
			int buttonWidth = 36, buttonHeight = 36, padding = 4;
			// Positions are absolute and come from the window position at load time; with the
			// default window at (4,4), the first button sits at (12,54) and each column is 40
			// pixels further right.
			int startX = WindowDimensions.X + padding * 2, startY = WindowDimensions.Y + 50;

			for (int i = 0; i < labels.Length; i++)
			{
				string label = labels[i];
				// Four buttons per row, so index 6 is row 1, column 2, the "6" button.
				int row = i / 4, col = i % 4;
				Rectangle buttonArea = new Rectangle(startX + col * (buttonWidth + padding), startY + row * (buttonHeight + padding), buttonWidth, buttonHeight);
				Button button = new Button(this, buttonArea, label)
				{
					UnpressedColors = new Button.Colors
					{
						FillColor = Color98.DarkGray,
						TextColor = Color98.Black,
						RectColors = new RectColors(Color98.White)
					},
					PressedColors = new Button.Colors
					{
						FillColor = Color98.DarkGray,
						TextColor = Color98.Black,
						RectColors = new RectColors(Color98.White)
					}
				};

				// label is declared inside the loop, so each closure keeps its own button's text.
				button.OnReleased += () => HandleInput(label);
				buttons.Add(button);
			}
		}

		private void onInput(char c)
		{
			if (!Selected) return;

			switch (c)
			{
				case '\b': // Backspace
					if (currentInput.Length > 0)
						currentInput = currentInput.Substring(0, currentInput.Length - 1);
					break;
				case '\r': // Enter
				case '=':
					HandleInput("=");
					break;
				default:
					// Typing allows '.', which no button offers; any other character besides c or
					// C is ignored.
					if (char.IsDigit(c) || "+-*/.".Contains(c))
					{
						if (currentInput.Length < MaxInputLength)
							currentInput += c;
					}
					else if (c == 'c' || c == 'C')
					{
						HandleInput("C");
					}
					break;
			}
		}

		private void HandleInput(string input)
		{
			// Any input clears a shown error, so the next key press after "Error!" starts from
			// empty state.
			errorMessage = ""; // Clear error message on button press

			if (input == "C")
			{
				currentInput = "";
				lastResult = "";
				return;
			}

			if (input == "=")
			{
				try
				{
					var expression = currentInput;

					if (string.IsNullOrWhiteSpace(expression)) return;

					// A leading operator continues from the previous result, e.g. lastResult "12"
					// and input "*2" evaluate "12*2" to 24.
					if ("+-*/".Contains(expression[0]) && !string.IsNullOrEmpty(lastResult))
						expression = lastResult + expression;

					double result = EvaluateExpression(expression);
					// Invariant formatting keeps '.' as the decimal separator, so the result can
					// be prefixed to a later expression.
					lastResult = result.ToString(System.Globalization.CultureInfo.InvariantCulture);
					currentInput = "";
				}
				catch (Exception)
				{
					// Any evaluation failure, such as the incomplete "5+", wipes both the input
					// and the stored result.
					errorMessage = "Error!";
					currentInput = "";
					lastResult = "";
				}
			}
			else
			{
				if (currentInput.Length < MaxInputLength)
				{
					currentInput += input;
				}
			}
		}

		private static double EvaluateExpression(string expression)
		{
			// The invariant locale makes Compute parse numbers with '.'; the empty filter string
			// means only the expression is evaluated, and the result is always converted to
			// double.
			System.Data.DataTable dataTable = new System.Data.DataTable
			{
				Locale = System.Globalization.CultureInfo.InvariantCulture
			};
			return Convert.ToDouble(dataTable.Compute(expression, ""));
		}
	}
}
