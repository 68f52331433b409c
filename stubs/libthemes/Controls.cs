namespace libthemes.Controls { public class MaskedPasswordBox : System.Windows.Controls.TextBox {} }
