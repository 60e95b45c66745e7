/// <summary>
/// 脸的年龄类型 (Character.faceAgeType); the second face, reached at character2ndFaceAge, is 1.
/// </summary>
public static class FaceAgeType
{
    public const int KID = 0;
}
