/// <summary>
/// Holds seven internal fields that code in the assembly can read or overwrite; four getters return
/// Title, Summary, Owner and Category unchanged, while Key, Label and Timestamp have only their
/// fields.
/// </summary>
internal class Record {
    internal string Key;
    internal string Label;
    internal System.DateTime Timestamp;
    internal string Title;
    internal string Summary;
    internal string Owner;
    internal string Category;
    [System.Runtime.CompilerServices.SpecialName]
    public string GetTitle() {
        return this.Title;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public string GetSummary() {
        return this.Summary;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public string GetOwner() {
        return this.Owner;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public string GetCategory() {
        return this.Category;
    }
    /// <summary>
    /// Sets nothing, so strings start null and Timestamp at DateTime.MinValue.
    /// </summary>
    public Record() {
    }
}
