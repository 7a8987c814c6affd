/// <summary>
/// Objects that add their own settings controls to a given EditMenu.
/// </summary>
public interface IObjectSettingsTarget
{
    void AddObjectSettingsUI(EditMenu menu);
}
