/// <summary>
/// 角色说的一句话: 文本与权重 (权重高的话可以打断正在说的话)
/// </summary>
public class Word
{
    public string text;
    public int weight;

    public Word(string text, int weight)
    {
        this.text = text;
        this.weight = weight;
    }
}
