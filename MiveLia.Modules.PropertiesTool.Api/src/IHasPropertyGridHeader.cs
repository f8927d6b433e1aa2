namespace MiveLia.Modules.PropertiesTool.Api
{
    //Optional interface for items registered for the PropertyTool - to override the header (title bar) for this item
    public interface IHasPropertyGridHeader
    {
        //The object that will be bound to the header (title bar)
        public object PropertyToolHeader { get; }
        /// <summary>
        /// Both members are read-only, so implementers decide the header per item.
        /// </summary>
        public string PropertyToolHeaderTemplate { get; }
        public bool ShowHeaderOnly { get; }
    }
}
