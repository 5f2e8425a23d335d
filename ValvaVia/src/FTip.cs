/// <summary>
/// Holds one tip's ID, its localization key in Name and its text in Details; Initialize clears both
/// strings.
/// </summary>
public class FTip {
    public int ID { get; set; }
    public string Name { get; set; }
    public string Details { get; set; }

    public FTip(int id) {
        Initialize(id);
    }

    public void Initialize(int id) {
        ID = id;
        Name = "";
        Details = "";
    }
}
