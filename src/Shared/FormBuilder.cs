/*
 * Builds a WinForms filter panel from field and button definitions, and keeps every control and
 * button it creates in name-keyed dictionaries so callers can read or change them later.
 * BuildFilterPanel creates each field through CreateControl and hands placement to
 * ClassFormStandard.EGSetControlPlace, which returns the next free top. It then applies any
 * default value and lays the visible buttons in one row beneath the fields. The dictionaries
 * persist across calls on one instance, so GetValues, GetControl and GetButton also cover panels
 * built earlier by the same builder.
 */
using LanneVia.Sync.WinForms.Sections;

namespace LanneVia.Sync.WinForms.Shared
{
    public class FormBuilder
    {
        /// <summary>
        /// Places each field with its label; the top it returns drives the vertical layout.
        /// </summary>
        private ClassFormStandard formStandard;

        /// <summary>
        /// Fills combo boxes whose definition has a DataSource, using
        /// StaticVar.sqlConnectionString.
        /// </summary>
        private ClassMssqlLoader mssqlLoader;
        /// <summary>
        /// Keyed by field Name. A repeated name overwrites the earlier entry, which leaves the
        /// older control on its panel but unreachable through GetControl or GetValues.
        /// </summary>
        private Dictionary<string, Control> controls = new Dictionary<string, Control>();
        /// <summary>
        /// Holds only visible buttons, since hidden definitions are never created.
        /// </summary>
        private Dictionary<string, Button> buttons = new Dictionary<string, Button>();
        public FormBuilder()
        {
            formStandard = new ClassFormStandard();
            mssqlLoader = new ClassMssqlLoader();
        }

        /// <summary>
        /// Fields are created and placed in list order, and a null fields list throws when the loop
        /// starts. The width follows the parent, so a 1000-pixel parent gives 734. The height of
        /// 105 is only a starting value, because it is recomputed at the end from the final layout
        /// position.
        /// </summary>
        public Panel BuildFilterPanel(Control parent, string title, List<FormFieldDefinition> fields, List<ButtonDefinition> buttonDefs = null)
        {
            int panelWidth = parent.Width - 266;
            Panel panel = new Panel
            {
                Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top,
                BackColor = SystemColors.ActiveCaption,
                Location = new Point(263, 3),
                Size = new Size(panelWidth, 105),
                Font = new Font("Segoe UI", 10F, FontStyle.Regular, GraphicsUnit.Point, 0),
            };

            // Running y position; each step below moves it down, and its final value sets the
            // panel height.
            int top = 10;
            int left = 10;
            int hspace = 10;

            if (!string.IsNullOrEmpty(title))
            {
                Label titleLabel = new Label
                {
                    Location = new Point(left, top + 2),
                    Font = new Font(panel.Font, FontStyle.Bold),
                    Text = title,
                    AutoSize = true
                };
                panel.Controls.Add(titleLabel);
                top += titleLabel.Height + hspace;
            }

            foreach (var fieldDef in fields)
            {
                Control ctrl = CreateControl(fieldDef);
                controls[fieldDef.Name] = ctrl;
                // The control is registered before placement, and its default is applied only
                // after it sits on the panel.
                top = formStandard.EGSetControlPlace(panel, ctrl, fieldDef.Label, fieldDef.MaxLength, top, left);

                if (fieldDef.DefaultValue != null)
                {
                    // A value whose runtime type doesn't fit the control's cast throws here, for
                    // example a string default on a CheckBox.
                    SetControlValue(ctrl, fieldDef.DefaultValue);
                }
            }

            if (buttonDefs != null && buttonDefs.Count > 0)
            {
                top = AddButtons(panel, buttonDefs, top, left, hspace);
            }

            // If AddButtons returned 120, the panel becomes 130 high.
            panel.Height = top + 10;
            return panel;
        }

        /// <summary>
        /// Starts 10 pixels below top and returns the top for whatever follows, so for top 80 the
        /// buttons sit at y 90 and 120 is returned. The row never wraps. Hidden definitions take no
        /// space.
        /// </summary>
        private int AddButtons(Panel panel, List<ButtonDefinition> buttonDefs, int top, int left, int hspace)
        {
            int buttonTop = top + 10;
            int buttonLeft = left;

            foreach (var buttonDef in buttonDefs.Where(b => b.Visible))
            {
                Button button = CreateButton(buttonDef);
                button.Location = new Point(buttonLeft, buttonTop);
                panel.Controls.Add(button);
                buttons[buttonDef.Name] = button;

                if (buttonDef.ShortcutKey != Keys.None)
                {
                    // This runs while the panel is still filling, so the shortcut reaches the
                    // controls already on it, including this button, but not buttons added after
                    // it.
                    ConfigureShortcut(panel, button, buttonDef.ShortcutKey);
                }

                // With left 10 and hspace 10, widths of 100 and 80 put the second button at x 120
                // and a third at 210.
                buttonLeft += button.Width + hspace;
            }

            return buttonTop + 30;
        }

        /// <summary>
        /// Height is fixed at 25 and Width comes from the definition. Style, icon and click handler
        /// are applied in that order.
        /// </summary>
        private Button CreateButton(ButtonDefinition buttonDef)
        {
            Button button = new Button
            {
                Name = buttonDef.Name,
                Text = buttonDef.Text,
                Width = buttonDef.Width,
                Height = 25,
                UseVisualStyleBackColor = true,
                Cursor = Cursors.Hand
            };

            ApplyButtonStyle(button, buttonDef.Type);

            if (buttonDef.Icon != null)
            {
                // The icon is redrawn into a new 16 by 16 bitmap that the button keeps; the source
                // image is not changed.
                button.Image = ResizeImage(buttonDef.Icon, 16, 16);
                button.ImageAlign = ContentAlignment.MiddleLeft;
                button.TextAlign = ContentAlignment.MiddleRight;
                button.TextImageRelation = TextImageRelation.ImageBeforeText;
            }

            if (buttonDef.ClickHandler != null)
            {
                button.Click += buttonDef.ClickHandler;
            }

            return button;
        }

        /// <summary>
        /// Only these four types get a flat, borderless, white-text look with their own fill. Any
        /// other ButtonType keeps the look set in CreateButton.
        /// </summary>
        private void ApplyButtonStyle(Button button, ButtonType type)
        {
            switch (type)
            {
                case ButtonType.Submit:
                    button.BackColor = Color.FromArgb(92, 184, 92);
                    button.ForeColor = Color.White;
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderSize = 0;
                    break;

                case ButtonType.Cancel:
                    button.BackColor = Color.FromArgb(217, 83, 79);
                    button.ForeColor = Color.White;
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderSize = 0;
                    break;

                case ButtonType.Search:
                    button.BackColor = Color.FromArgb(91, 192, 222);
                    button.ForeColor = Color.White;
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderSize = 0;
                    break;

                case ButtonType.Export:
                    button.BackColor = Color.FromArgb(40, 167, 69);
                    button.ForeColor = Color.White;
                    button.FlatStyle = FlatStyle.Flat;
                    button.FlatAppearance.BorderSize = 0;
                    break;

            }
        }

        private void ConfigureShortcut(Panel panel, Button button, Keys shortcutKey)
        {
            // Only KeyCode is compared, so modifiers are ignored: Ctrl+F and F both click a button
            // bound to F. The handler stays attached for the life of the panel. A panel takes no
            // focus, so the handler also goes on the fields and buttons already on it.
            KeyEventHandler shortcut = (sender, e) =>
            {
                if (e.KeyCode == shortcutKey)
                {
                    button.PerformClick();
                }
            };
            panel.KeyDown += shortcut;
            foreach (Control control in panel.Controls) control.KeyDown += shortcut;
        }

        /// <summary>
        /// Stretches the whole source to exactly width by height, so the aspect ratio is not kept.
        /// The source DPI is copied so the bitmap keeps the source's resolution.
        /// </summary>
        private Image ResizeImage(Image image, int width, int height)
        {
            var destRect = new Rectangle(0, 0, width, height);
            var destImage = new Bitmap(width, height);

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                using (var wrapMode = new System.Drawing.Imaging.ImageAttributes())
                {
                    // Mirroring past the edges gives the bicubic filter real pixels to sample at
                    // the borders, which avoids a faint fringe around the icon.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }

            return destImage;
        }

        /// <summary>
        /// Returns null for unknown names and for buttons whose definition was hidden.
        /// </summary>
        public Button GetButton(string name)
        {
            return buttons.ContainsKey(name) ? buttons[name] : null;
        }

        public void EnableButton(string name, bool enabled)
        {
            if (buttons.ContainsKey(name))
                buttons[name].Enabled = enabled;
        }

        /// <summary>
        /// MaxLength reaches only text boxes. Width reaches text boxes, combo boxes and numeric
        /// boxes. An unlisted type falls back to a plain TextBox with default size.
        /// </summary>
        private Control CreateControl(FormFieldDefinition field)
        {
            switch (field.Type)
            {
                case FieldType.TextBox:
                    return new TextBox
                    {
                        Name = field.Name,
                        MaxLength = field.MaxLength,
                        Width = field.Width
                    };

                case FieldType.MultilineText:
                    return new TextBox
                    {
                        Name = field.Name,
                        MaxLength = field.MaxLength,
                        Width = field.Width,
                        Multiline = true
                    };

                case FieldType.ComboBox:
                    return CreateComboBox(field);

                case FieldType.CheckBox:
                    return new CheckBox { Name = field.Name };

                case FieldType.DatePicker:
                    return new DateTimePicker
                    {
                        Name = field.Name,
                        Format = DateTimePickerFormat.Short
                    };

                case FieldType.NumericUpDown:
                    // Keeps the default range of 0 to 100, so SetControlValue throws on a default
                    // outside it.
                    return new NumericUpDown
                    {
                        Name = field.Name,
                        Width = field.Width
                    };

                // ListBox and CheckedListBox have no case in SetControlValue or GetControlValue,
                // so defaults are skipped and GetValues reports null for them.
                case FieldType.ListBox:
                    return new ListBox
                    {
                        Name = field.Name,
                        SelectionMode = SelectionMode.MultiSimple
                    };

                case FieldType.CheckedListBox:
                    return new CheckedListBox
                    {
                        Name = field.Name,
                        CheckOnClick = true
                    };

                default:
                    return new TextBox { Name = field.Name };
            }
        }

        /// <summary>
        /// Without a DataSource the combo stays empty; otherwise it is filled while the panel is
        /// being built.
        /// </summary>
        private ComboBox CreateComboBox(FormFieldDefinition field)
        {
            var combo = new ComboBox
            {
                Name = field.Name,
                Width = field.Width
            };

            if (!string.IsNullOrEmpty(field.DataSource))
            {
                mssqlLoader.eg_combo_load_sql(combo, field.DataSource, StaticVar.sqlConnectionString);
            }

            return combo;
        }

        /// <summary>
        /// Controls with no matching case are left untouched. A CheckBox needs a bool and a
        /// DateTimePicker a DateTime, while NumericUpDown takes anything Convert.ToDecimal
        /// converts, such as an int.
        /// </summary>
        private void SetControlValue(Control control, object value)
        {
            switch (control)
            {
                case TextBox txt:
                    txt.Text = value.ToString();
                    break;

                case CheckBox chk:
                    chk.Checked = (bool)value;
                    break;

                case ComboBox cmb:
                    // Sets SelectedValue, while GetControlValue reads the Key of the selected
                    // ClassComboItems.
                    cmb.SelectedValue = value;
                    break;

                case DateTimePicker dtp:
                    dtp.Value = (DateTime)value;
                    break;

                case NumericUpDown num:
                    num.Value = Convert.ToDecimal(value);
                    break;
            }
        }

        /// <summary>
        /// Null both for unknown names and for a control that is not a T.
        /// </summary>
        public T GetControl<T>(string name) where T : Control
        {
            return controls.ContainsKey(name) ? controls[name] as T : null;
        }

        /// <summary>
        /// Returns a new dictionary on each call, with one entry per registered field across every
        /// panel this builder made.
        /// </summary>
        public Dictionary<string, object> GetValues()
        {
            var values = new Dictionary<string, object>();
            foreach (var kvp in controls)
            {
                values[kvp.Key] = GetControlValue(kvp.Value);
            }
            return values;
        }

        private object GetControlValue(Control control)
        {
            // A combo yields null when nothing is selected or the item is not a ClassComboItems.
            return control switch
            {
                TextBox txt => txt.Text,
                CheckBox chk => chk.Checked,
                ComboBox cmb => (cmb.SelectedItem as ClassComboItems)?.Key,
                DateTimePicker dtp => dtp.Value,
                NumericUpDown num => num.Value,
                _ => null
            };
        }
    }

    /// <summary>
    /// MaxLength defaults to 100 and Width to 400 pixels when not set.
    /// </summary>
    public class FormFieldDefinition
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public int MaxLength { get; set; } = 100;
        public int Width { get; set; } = 400;
        public FieldType Type { get; set; }
        public string DataSource { get; set; }  // For ComboBox
        public object DefaultValue { get; set; }
        public bool Required { get; set; }

    }
}
