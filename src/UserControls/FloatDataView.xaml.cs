/*
 * Pairs two ushort registers and their item views into a FloatDataHolder, in the given byte order.
 * It labels the view with both register numbers and binds the view to that holder.
 */
using Serial_Wizard.DataClasses;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Serial_Wizard.UserControls
{
    /// <summary>
    /// Interaction logic for FloatDataView.xaml
    /// </summary>
    public partial class FloatDataView : System.Windows.Controls.UserControl
    {
        public FloatDataHolder data;
        public FloatDataView(UshortRegisterDataHolder register1, UshortRegisterDataHolder register2, HoldingRegisterItemView item1, HoldingRegisterItemView item2, EndiannnessDataHolder.ByteOrder order = EndiannnessDataHolder.ByteOrder.BigEndian)
        {
            InitializeComponent();
            data = new FloatDataHolder(register1, register2, item1, item2, order);

            // Each number is padded to four digits, so registers 7 and 8 show as "0007 / 0008".
            registerNoTextBlock.Text = register1.RegisterNumber.ToString().PadLeft(4, '0') + " / " + register2.RegisterNumber.ToString().PadLeft(4, '0');
            DataContext = data;
        }

        private void decValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        private void hexValueTextBox_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Marking every key handled stops the hex box from taking keyboard edits.
            e.Handled = true;
        }
    }
}
