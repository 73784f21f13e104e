namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Enums
{
    /// <summary>
    /// Налоговые группы по ставке НДС. Группа В имеет ту же ставку 20%, что и Б, поэтому по ставке
    /// выбирается Б.
    /// </summary>
    public enum VATPerc
    {
        А = 0,
        Б = 20,
        Г = 9
    }
}
