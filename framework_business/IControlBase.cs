namespace framework_business
{
    /// <summary>a control that its host or a sibling can ask to load its data again</summary>
    public interface IControlBase
    {
        void ReloadControl();
    }
}
