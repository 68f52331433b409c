namespace BelreRen.Events
{
    public delegate void EpgDataTableEventHandler(object sender, EpgDataTableEventArgs e);
    public delegate void AccountEventHandler(object sender, AccountEventArgs e);
}
