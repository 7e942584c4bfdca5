/*
 * Defines a text column and the cell it creates. The definition stores the data field path, font
 * size, string format and converter as dependency properties. CreateElement copies their current
 * values into a new cell for each row, so later changes to the definition do not reach existing
 * cells. The cell takes the row data as DataContext and, when its template supplies a ValueText
 * block, binds that block's Text one way to the data field with the format and converter.
 * Selection changes leave the cell's look as it is.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using System.Windows.Data;

namespace WPFLibrary.TableViews
{
    public class TableTextColumnDefinition : TableColumnDefinition
    {
        /// <summary>
        /// Defaults to 14; the other properties have no default, and a null or empty DataField
        /// means no binding is made.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(int), typeof(TableTextColumnDefinition),
            new PropertyMetadata(14));
        public static readonly DependencyProperty DataFieldProperty = DependencyProperty.Register("DataField", typeof(String), typeof(TableTextColumnDefinition));
        public static readonly DependencyProperty BindingStringFormatProperty = DependencyProperty.Register("BindingStringFormat", typeof(String), typeof(TableTextColumnDefinition));
        public static readonly DependencyProperty BindingConverterProperty = DependencyProperty.Register("BindingConverter", typeof(IValueConverter), typeof(TableTextColumnDefinition));
        public static readonly DependencyProperty BindingConverterParameterProperty = DependencyProperty.Register("BindingConverterParameter", typeof(Object), typeof(TableTextColumnDefinition));

        public TableTextColumnDefinition()
        {
        }

        public String DataField
        {
            get
            {
                return this.GetValue(DataFieldProperty) as String;
            }
            set
            {
                this.SetValue(DataFieldProperty, value);
            }
        }

        public int FontSize
        {
            get
            {
                return (int)this.GetValue(FontSizeProperty);
            }
            set
            {
                this.SetValue(FontSizeProperty, value);
            }
        }

        public String BindingStringFormat
        {
            get
            {
                return this.GetValue(BindingStringFormatProperty) as String;
            }
            set
            {
                this.SetValue(BindingStringFormatProperty, value);
            }
        }

        public IValueConverter BindingConverter
        {
            get
            {
                return this.GetValue(BindingConverterProperty) as IValueConverter;
            }
            set
            {
                this.SetValue(BindingConverterProperty, value);
            }
        }

        public object BindingConverterParameter
        {
            get
            {
                return this.GetValue(BindingConverterParameterProperty);
            }
            set
            {
                this.SetValue(BindingConverterParameterProperty, value);
            }
        }

        /// <summary>
        /// Reporting false keeps TableRow from wiring Click on these cells.
        /// </summary>
        public override bool IsClickable
        {
            get
            {
                return false;
            }
        }

        public override FrameworkElement CreateElement(object rowData)
        {
            return new TableTextColumnElement(UIIndex, rowData, this.DataField, this.FontSize, this.BindingStringFormat, this.BindingConverter, this.BindingConverterParameter);
        }
    }

    public class TableTextColumnElement : TableColumnElement
    {
        TextBlock _valueText;

        string _dataField;
        int _fontSize;
        string _bindingStringFormat;
        IValueConverter _bindingConverter;
        object _bindingConverterParameter;

        static TableTextColumnElement()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableTextColumnElement), new FrameworkPropertyMetadata(typeof(TableTextColumnElement)));
        }

        public TableTextColumnElement(int uiIndex, object rowData, string dataField, int fontSize, string bindingStringFormat, IValueConverter bindingConverter, object converterParameter)
        {
            // A negative index turns off the automatic column background, and parity picks the
            // color: 0 gives the first color and 3 the second. For -1 there is no automatic
            // background, and since -1 % 2 is -1 in C#, it is not the first color either.
            this.AutoGenerateColumnBackground = uiIndex >= 0;
            this.ColumnBackgroundUseFirstColor = uiIndex % 2 == 0;

            this.DataContext = rowData;
            _dataField = dataField;
            _fontSize = fontSize;
            _bindingStringFormat = bindingStringFormat;
            _bindingConverter = bindingConverter;
            _bindingConverterParameter = converterParameter;

            if (_valueText != null && !String.IsNullOrEmpty(_dataField))
            {
                SetupBinding(_valueText);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The binding is made here because the ValueText block exists only once the template
            // is applied; a template applied again binds the new block.
            _valueText = this.GetTemplateChild("ValueText") as TextBlock;

            if (_valueText != null && !String.IsNullOrEmpty(_dataField))
            {
                SetupBinding(_valueText);
            }
        }

        /// <summary>
        /// Binds against the DataContext set in the constructor. StringFormat is set only when
        /// non-empty, and the converter parameter only along with a converter. Example: DataField
        /// Count with format "Qty: {0}" shows a value of 7 as Qty: 7.
        /// </summary>
        private void SetupBinding(TextBlock text)
        {
            Binding binding = new Binding();
            binding.Path = new PropertyPath(_dataField);
            binding.Mode = BindingMode.OneWay;
            if (!String.IsNullOrEmpty(_bindingStringFormat))
            {
                binding.StringFormat = _bindingStringFormat;
            }
            if (_bindingConverter != null)
            {
                binding.Converter = _bindingConverter;
                binding.ConverterParameter = _bindingConverterParameter;
            }
            text.SetBinding(TextBlock.TextProperty, binding);

            // Set as a local value, so it takes precedence over a FontSize setter in the block's
            // style.
            text.FontSize = _fontSize;
        }

        public override void ChangeToSelectedState()
        {
        }

        public override void ChangeToUnselectedState()
        {
        }
    }
}
