using DALTENIA.Version;

public static partial class Scenes
{
    // 개발 도구: 코드가 불러오지 않는 씬이라 --scene 으로만 연다.
    static partial void RegisterTools()
    {
        UnityEngine.SceneManagement.SceneManager.builders["Converter"] = () => Add<Converter>("Converter");
        UnityEngine.SceneManagement.SceneManager.builders["EncryptRelease"] = () => Add<EncryptRelease>("EncryptRelease");
        UnityEngine.SceneManagement.SceneManager.builders["PublishManager"] = () =>
        {
            // VersionBundle 이 게임 폴더의 UpdateFlag.txt 경로를 정한다.
            Add<VersionBundle>("VersionBundle");
            Add<PublishManager>("PublishManager");
        };
    }
}
