namespace FormsPublisher
{
    //SetTextCallback 委托
    delegate void SetTextCallback(string text);
    //VoidCallback 委托
    delegate void VoidCallback();
}
