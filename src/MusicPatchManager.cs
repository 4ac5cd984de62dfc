/*
 * Runs the launcher's startup: it checks the network and fetches a server version file. It then
 * either hands off to a client updater and quits, or downloads each pending patch archive,
 * extracts it into its target folder and records the applied version, and finally starts loading
 * game data. The work runs as chained coroutines, and the async file writes and extraction report
 * back through callbacks that set local flags, which the coroutines poll each frame. isStopForce
 * and errorMessage carry failures: a failing step sets both, and later steps test the flag and
 * skip their work. Update reads the per-bundle progress arrays every frame to draw one combined
 * bar.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using DALTENIA.Version;

using TMPro;

using ICSharpCode.SharpZipLib.Zip;

public class MusicPatchManager : MonoBehaviour
{
    // === Inspector Fields ===
    [Header("Web")]
    [SerializeField] private Image progressImage;
    [SerializeField] private TMP_Text commentText;
    [SerializeField] private TMP_Text progressText;
    [SerializeField] private TMP_Text sizeText;

    [Header("Bundle")]
    [SerializeField] private VersionBundle versionBundle;
    [SerializeField] private BundlePackage package;

    [Header("Audio")]
    [SerializeField] private AudioSource completeSe;
    [SerializeField] private AudioSource errorSe;

    // === Const ===
    private const float BYTE_TO_MB = 1024 * 1024;
    /// <summary>
    /// {0} is filled with a bundle name, so each patch is fetched as a zip archive named after its
    /// bundle.
    /// </summary>
    private const string URL_FORMAT = "https://patchserver.example/DALTENIA_PatchServer/archive/refs/heads/{0}.zip";

    // === Inner Variable ===
    private DownloadPatch[] patchBundles;

    /// <summary>
    /// One slot per bundle while patching. A download slot tops out at 1.9 and a patch slot at 0.1,
    /// so Update's average over both arrays reaches 1.0 only when every bundle is downloaded and
    /// extracted.
    /// </summary>
    private float[] downloadProgress;
    private float[] patchProgress;
    /// <summary>
    /// Sum of the pending bundles' sizes in bytes; while it stays 0, Update shows no size text.
    /// </summary>
    private ulong totalSize;

    private bool isStopForce = false;   // 강제로 종료할 경우 체크.
    private string errorMessage;        // 에러 메시지 표시.

    /// <summary>
    /// Set in Start before any download, because ConvertZipPath formats bundle names into it; each
    /// archive is stored inside Application.dataPath as &lt;name&gt;.zip.
    /// </summary>
    private string ZIP_PATH_FORMAT;
    private VersionData serverData;

    /// <summary>
    /// Set when the server requires a full client update; Start then never starts the
    /// patch-and-load coroutine.
    /// </summary>
    private bool isUpdateClient = false;

    // === 초기화 ===
    IEnumerator Start()
    {
        // 0. 유저, 옵션 확인.
        User.Instance.Check();
        Setting.Instance.Check();

        // 0. 지정된 경로 초기화.
        ZIP_PATH_FORMAT = Application.dataPath + "/{0}.zip";

        // 1. 버전 패치 체크.
        patchBundles = new DownloadPatch[0];

        // Reset before the checks because every later step tests this flag.
        isStopForce = false;
        yield return new WaitForSeconds(1f);

        // With no network the version check is skipped, but IEUpdatePatch still runs and loads the
        // music data already on disk.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            isStopForce = true;
            isUpdateClient = false;
            yield return StartCoroutine(ShowPopup("인터넷이 연결되어 있지 않습니다\n버전 체크를 생략합니다"));
        }

        if (!isStopForce)
        {
            commentText.text = "최신 업데이트 확인중...";
            yield return StartCoroutine(IECheckVersion());
            // IECheckVersion reports failure only through the flag and errorMessage, so its popup
            // is shown here.
            if (isStopForce)
                yield return StartCoroutine(ShowPopup(errorMessage));
        }

        // 다운로드 시작.
        if(!isUpdateClient)
            StartCoroutine(IEUpdatePatch());
    }
    /// <summary>
    /// Patches only when the version check produced bundles and nothing has failed. Otherwise it
    /// goes straight to the music check and data load, so a skipped or failed update still lets the
    /// game start.
    /// </summary>
    IEnumerator IEUpdatePatch()
    {
        if (!isStopForce && patchBundles.Length > 0)
        {
            // 1. 용량 체크.
            if (!isStopForce)
            {
                // Worked example: a 100 MB bundle needs 200 MB for the archive plus its extracted
                // files and a 20 MB margin, 220 MB in all. The sum over all bundles is checked
                // against the drive that holds the data folder.
                ulong totalNeedSizeForPatch = 0;
                for (int i = 0; i < patchBundles.Length; i++)
                {
                    ulong size = patchBundles[i].size;
                    size *= 2;  // 패치 파일 다운받고 압축풀기로 실제 용량의 2배가 필요함.
                    size += (ulong)(patchBundles[i].size * 0.2f);   // 20% 여유 공간 확보.
                    totalNeedSizeForPatch += size;
                }

                // 필요한 용량 보다 드라이브 크기가 적다면, 패치를 할 수 없음.
                CheckDriveSize(totalNeedSizeForPatch);
            }

            // 오류 메시지 표시.
            if (isStopForce)
                yield return StartCoroutine(ShowPopup(errorMessage));

            // 2. 패치 파일 받으면서 압축 풀기.
            if (!isStopForce)
            {
                // Runs the patch coroutine inline. It stops at the first failure and has already
                // shown its own popup by then.
                yield return IEPatch();

                // 패치가 끝난후 사운드.
                if (!isStopForce)
                {
                    completeSe.Play();
                    SystemPopup.Instance.Show("업데이트가 완료되었습니다!");
                }
            }
        }

        // 음악 폴더가 아무것도 없다면 실행하지 않음.
        if(MusicDB.GetFolderNames().Length == 0)
        {
            // Quitting waits for the popup's confirm callback.
            Popup.Instance.Show("게임을 실행할 음악 파일이 없습니다.\n게임을 종료합니다.",
                () => Application.Quit());
            yield break;
        }

        // 3. 로드 시작.
        {
            // 최신 버전에 모든 리소스 목록 정리.
            commentText.text = "데이터 로드 중...";

            // 가용 용량 정보 초기화.
            totalSize = 0;

            // 초기화 또는 다운로드가 오래걸릴 때를 대비해서, 로드된 리소스목록 => 100%
            downloadProgress = new float[1];    // 초기화 or 다운로드 이벤트
            // With one download slot and no patch slots, Update's ratio equals the p reported by
            // StartInitialize.
            patchProgress = new float[0];       // 압축

            package.StartInitialize(
                (float p, bool isDone) =>
                {
                    // 초기화 or 다운로드 과정.
                    downloadProgress[0] = p;

                    if(isDone)
                        commentText.text = "게임이 곧 시작됩니다.";
                });
        }
    }

    // === Check Version ===
    IEnumerator IECheckVersion()
    {
        // 네트워크를 이용해서 서버파일 가져오기.
        string serverDataText = string.Empty;
        {
            using UnityWebRequest request = UnityWebRequest.Get("https://patchserver.example/DALTENIA_PatchServer/raw/ServerFile/ServerVersion.txt");
            // The request is polled each frame. The body text is read before the result is
            // checked, and it is parsed only on success.
            request.SendWebRequest();

            // 종료될 때까지.
            while (!request.isDone)
                yield return null;

            // 요청한 파일의 텍스트 얻기.
            serverDataText = request.downloadHandler.text;

            if (request.result == UnityWebRequest.Result.Success)
            {
                // The parsed value also supplies patchUrl for the Tab shortcut in Update.
                serverData = JsonUtility.FromJson<VersionData>(serverDataText);

                // 클라이언트 버전 체크.
                // 클라이언트 버전이 업데이트가 필요한 경우.
                if (versionBundle.Init(serverData))
                {
                    // 클라이언트가 구버전이라면, 패치를 할 수 없다.
                    // 클라이언트 압축을 해제할 프로그램을 시작한다.
                    isUpdateClient = true;
                    // No patch bundles are loaded on this branch, and Start skips IEUpdatePatch
                    // because isUpdateClient is set. The app quits half a second after the confirm
                    // callback launches the updater.
                    Popup.Instance.Show("클라이언트 업데이트 확인\n자동 업데이트를 시작합니다.", () =>
                    {
                        // 패치가 완료되면 종료한다.
                        Windows.StartUpdater();
                        // Invoke finds the method by its name, so renaming Quit breaks this call.
                        Invoke("Quit", 0.5f);
                    });
                }
                else
                {
                    // 패치를 해야한다면 보유중인 패치 목록 받아오기.            
                    patchBundles = versionBundle.GetPatchList();
                    // Adds onto totalSize's current value; IEUpdatePatch resets it to 0 before
                    // data loading.
                    for (int i = 0; i < patchBundles.Length; i++)
                        totalSize += patchBundles[i].size;
                }
            }
            else
            {
                // A network or HTTP failure stops the update but not the game: Start shows
                // errorMessage, and IEUpdatePatch then skips patching.
                isStopForce = true;
                errorMessage = "최신 버전을 확인할 수 없습니다.\n업데이트 체크를 생략합니다.";
            }
        }
    }
    /// <summary>
    /// Target of the by-name Invoke in the client update branch.
    /// </summary>
    private void Quit()
    {
        Application.Quit();
    }

    // 필요한 메모리 용량에 충분한지 체크하기.
    private void CheckDriveSize(ulong needSize)
    {
        DriveInfo[] drives = DriveInfo.GetDrives();
        // Only the drive whose name matches the root of the data path is checked. If no drive
        // matches, no error is set and patching goes ahead.
        string root = Path.GetPathRoot(Application.dataPath);

        foreach (DriveInfo drive in drives)
        {
            // 데이터 경로가 있는 드라이브에 대해서만 체크.
            if (drive.Name == root)
            {
                ulong freeSize = (ulong)drive.AvailableFreeSpace;

                if (freeSize < needSize)
                {
                    // Sizes go through ToSize; for example, 2,306,867,200 bytes is 2200 MB and
                    // shows as 2.15GB.
                    errorMessage = string.Format("패치 파일 내려받기 실패.\n {0}드라이브의 용량이 부족합니다.\n필요 용량:{1} 남은 용량:{2}",
                        root[0], ToSize(needSize), ToSize(freeSize));

                    isStopForce = true;
                }
                else
                    Debug.Log("용량이 충분함");

                // Stops after the matching drive.
                break;
            }
        }
    }
    // 패치 시작.
    IEnumerator IEPatch()
    {
        // 최신 버전에 패치할 파일을 다운로드 및 진행상황 표시하기.
        // 다운로드 및 압축 진행.
        commentText.text = "패치 파일 다운로드 중...";

        int length = patchBundles.Length;
        // The arrays are sized to the bundle list so each index tracks its own progress; replacing
        // them also resets Update's bar to 0.
        downloadProgress = new float[length];
        patchProgress = new float[length];

        for (int i = 0; i < length; i++)
        {
            // Download, extraction and the version update happen one bundle at a time, in list
            // order.
            yield return IEDownloadPathFile(i); // 다운로드 받기.
            if (isStopForce)
            {
                yield return StartCoroutine(ShowPopup(errorMessage));
                break;
            }
                
            Debug.Log("패치 파일 다운로드 완료 : " + patchBundles[i].bundleName);

            // 해당 파일 압축 풀기및 패치하기.
            bool isEndApplyPatch = false;
            // ApplyPatch is async void, so its completion comes through this callback flag, polled
            // below, instead of an awaited task.
            ApplyPatch(i, () =>
            {
                isEndApplyPatch = true;
            });

            while (!isEndApplyPatch) yield return null;
            if (isStopForce)
            {
                yield return StartCoroutine(ShowPopup(errorMessage));
                break;
            }


            Debug.Log(patchBundles[i].bundleName + "의 적용 완료!");

            // 버전 정보 갱신.
            versionBundle.UpdateClient(patchBundles[i].bundleName);

            // 파일 핸들 해제를 기다리기 위한 짧은 대기.
            yield return new WaitForSeconds(0.2f);
        }
    }
    /// <summary>
    /// An archive that already exists at its zip path is reused and counted as fully downloaded
    /// (1.9).
    /// </summary>
    IEnumerator IEDownloadPathFile(int index)
    {
        // PatchZip안에 패치 파일이 있다면, 패치할 파일을 다운로드 하지 않는다.
        if (File.Exists(ConvertZipPath(patchBundles[index].bundleName)))
        {
            downloadProgress[index] = 1.9f;
            yield break;
        }

        using UnityWebRequest request = UnityWebRequest.Get(string.
            Format(URL_FORMAT, patchBundles[index].bundleName));
        request.SendWebRequest();

        // Both byte counts are scaled by 0.001, so the ratio is downloaded size over expected
        // size. For example, 30 MB of a 60 MB bundle gives 0.5, which is stored as 0.95 of 1.9.
        // The clamp keeps the ratio at most 1.
        double maxSize = patchBundles[index].size * 0.001;
        while (!request.isDone)
        {
            float ratio = Mathf.Clamp((float)((request.downloadedBytes * 0.001) / maxSize), 0, 1f);
            downloadProgress[index] = ratio * 1.9f; // 95%

            yield return null;
        }

        downloadProgress[index] = 1.9f; // 95%
        if (request.result == UnityWebRequest.Result.Success)
        {
            bool isEndWrite = false;
            // The whole response body is written to disk before extraction; the coroutine waits on
            // the flag that WriteZip's callback sets.
            WriteZip(request, index, () => {
                isEndWrite = true;
            });

            while (!isEndWrite) yield return null;
        }
        else
        {
            errorMessage = "패치 파일 받기 에러\n" +
                patchBundles[index].bundleName + "파일을 받을 수 없습니다.";

            isStopForce = true;
        }
    }
    /// <summary>
    /// Runs as async void outside the coroutine. A write failure sets the stop flag, and the
    /// callback fires in both cases so the waiting coroutine always resumes.
    /// </summary>
    private async void WriteZip(UnityWebRequest request, int index, Action onCallback)
    {
        string path = ConvertZipPath(patchBundles[index].bundleName);
        try
        {
            await File.WriteAllBytesAsync(
                path, request.downloadHandler.data);
        }
        catch
        {
            isStopForce = true;
            errorMessage = "패치 파일 쓰기 실패\n" +
                patchBundles[index].bundleName + "파일을 경로에 쓸 수 없습니다.\n" + path;
        }

        onCallback?.Invoke();
    }
    /// <summary>
    /// Skips extraction if an earlier step already failed, but still invokes onEnd so the wait loop
    /// in IEPatch ends.
    /// </summary>
    private async void ApplyPatch(int index, Action onEnd)
    {
        if (!isStopForce)
            await UnZip(index);

        onEnd?.Invoke();
    }
    /// <summary>
    /// First deletes the bundle's removeFolders from the music folder, then extracts the archive
    /// into unZipPath in two passes: one counts the entries for progress, the other writes them.
    /// </summary>
    private async Task UnZip(int index)
    {
        // 기존 파일에서 제거할 폴더들이 존재하는지 체크.
        {
            string removePath = string.Empty;
            try
            {
                // Each folder path must resolve inside Paths.rootMusicPath before it is deleted.
                // The first folder that fails skips the remaining deletions and the extraction.
                foreach (string folder in patchBundles[index].removeFolders)
                {
                    removePath = Paths.GetMusicFolderPath(folder);
                    if (!IsInsideFolder(Paths.rootMusicPath, removePath))
                        throw new InvalidDataException("Folder is outside of the music folder: " + folder);
                    if (Directory.Exists(removePath))
                        Directory.Delete(removePath, true);
                }
            }
            catch (Exception e)
            {
                errorMessage = "파일 수정 실패\n" +
                    "경로가 유효하지 않습니다.\n" + removePath + "\n" + e.Message;

                isStopForce = true;
            }
        }

        // 패치할 파일을 압축해제 실행.
        if (!isStopForce)
        {
            string zipPath = ConvertZipPath(patchBundles[index].bundleName);
            ZipEntry entry;
            ZipInputStream zipInputStream = null;
            try
            {
                // 전체 파일 갯수를 미리 확인 하는 작업.
                int current = 0;
                float max = 0;
                // The first pass only counts entries so progress can be a fraction; the stream is
                // then reopened, because ZipInputStream reads forward only.
                zipInputStream = new
                    ZipInputStream(File.OpenRead(zipPath));
                while ((entry = zipInputStream.GetNextEntry()) != null)
                    max++;

                // 압축 해제 작업.
                zipInputStream.Close();
                zipInputStream = new
                    ZipInputStream(File.OpenRead(zipPath));
                string rootFolderName = string.Empty;
                while ((entry = zipInputStream.GetNextEntry()) != null)
                {
                    // Each entry's work runs on a thread-pool task that is awaited before the next
                    // entry is read, so only one entry uses the shared stream at a time.
                    await Task.Run(() =>
                    {
                        // 압축 파일 내에 루트는 저장소 이름임.
                        if (string.IsNullOrEmpty(rootFolderName))
                            rootFolderName = entry.Name;  // 루트 이름 저장

                        // "DALTENIA_Patch2-2/02.Realize/readme.txt" => "/02.Realize/reademe.txt"
                        string strip = entry.Name.Replace(rootFolderName, string.Empty);

                        // 파일 또는 폴더명에 절대경로가 있을경우 경로와 폴더(파일)을 분리.
                        string directory = string.Empty;
                        string fileName = string.Empty;
                        if (!string.IsNullOrEmpty(strip))
                        {
                            directory = Path.GetDirectoryName(strip);
                            fileName = Path.GetFileName(strip);
                        }

                        // An entry with no file-name part, such as a name ending in a separator,
                        // is treated as a folder.
                        bool isDirectory = string.IsNullOrEmpty(fileName);
                        string folderPath = Path.Combine(patchBundles[index].unZipPath, directory);
                        string filePath = Path.Combine(patchBundles[index].unZipPath, directory, fileName);
                        // Any entry whose combined path resolves outside unZipPath throws into the
                        // catch below and stops the patch.
                        if (!IsInsideFolder(patchBundles[index].unZipPath, filePath))
                            throw new InvalidDataException("Entry is outside of the target folder: " + entry.Name);

                        // 폴더인 경우 폴더 생성하기.
                        if (isDirectory)
                        {
                            Directory.CreateDirectory(folderPath);
                        }
                        else
                        {
                            using (FileStream stream = File.Create(filePath))
                            {
                                // Copies the current entry's data in 2 KB chunks; a Read result of
                                // 0 or less marks the end of the entry.
                                int size = 2048;
                                byte[] data = new byte[2048];

                                while (true)
                                {
                                    size = zipInputStream.Read(data, 0, data.Length); // 파일을 읽어서 해당 바이트 배열을 반환함.
                                    if (size <= 0) break;

                                    stream.Write(data, 0, size);
                                }

                                stream.Close();
                            }
                        }

                        // 용량 확인.
                        {
                            current++;
                            // Extraction fills each bundle's patch slot up to 0.1; for example, 50
                            // of 200 entries gives 0.025.
                            patchProgress[index] = (current / max) * 0.1f;
                        }
                    });
                }

                patchProgress[index] = 0.1f;

                // The archive is deleted only after every entry is written, so after a failed
                // extraction it stays on disk for IEDownloadPathFile to reuse.
                File.Delete(zipPath);
            }
            catch
            {
                isStopForce = true;
                // Appends to any errorMessage text already present.
                errorMessage += "패치 파일 적용 실패\n" + zipPath;
            }
            finally
            {
                // Closes the stream on every exit path, including the throw from the path check.
                zipInputStream?.Close();
            }
        }
    }

    /// <summary>
    /// Plays the error sound and holds the calling coroutine until the popup is confirmed.
    /// </summary>
    private IEnumerator ShowPopup(string comment)
    {
        errorSe.Play();

        bool isConfirm = false;
        Popup.Instance.Show(comment, () => { isConfirm = true; });
        while (!isConfirm)
            yield return null;
    }
    /// <summary>
    /// Converts bytes to MB scaled by ratio, and switches to GB at 1024 MB. In Update a ratio of
    /// 0.5 on 200 MB shows 100.0MB, and 1536 MB prints as 1.50GB.
    /// </summary>
    private string ToSize(ulong value, float ratio = 1)
    {
        float megaBytes = (float)value / BYTE_TO_MB * ratio;
        if (megaBytes < 1024)
            return string.Format("{0:0.0}MB", megaBytes);
        else
            return string.Format("{0:0.00}GB", megaBytes / 1024);
    }
    private string ConvertZipPath(string bundleName) {
        return string.Format(ZIP_PATH_FORMAT, bundleName);
    }
    /// <summary>
    /// Compares absolute paths, with trailing separators trimmed, using a case-sensitive ordinal
    /// comparison. A path is inside when it equals the base or starts with the base plus a
    /// separator, so /x/Music2 is not inside /x/Music. An empty argument stands for the current
    /// directory.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.Equals(full, root, StringComparison.Ordinal)
            || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }
    private void Update()
    {
        // Shows a zero state until Start's coroutines allocate the progress arrays.
        if(downloadProgress == null || patchProgress == null)
        {
            commentText.text = "패치 파일 확인중...";
            progressImage.fillAmount = 0;
            progressText.text = "0%";
            sizeText.text = string.Empty;
            return;
        }

        // 다운로드 및 패치가 동시에 진행된다.
        float sum = downloadProgress.Sum() + patchProgress.Sum();
        int count = downloadProgress.Length + patchProgress.Length;
        float ratio = sum / count;

        // UI 갱신.
        progressImage.fillAmount = ratio;
        progressText.text = string.Format("{0:0.0}%", ratio * 100);

        if (totalSize <= 0)
            sizeText.text = string.Empty;
        else
            sizeText.text = string.Format("{0} / {1}",
            ToSize(totalSize, ratio), ToSize(totalSize));

        // patchURL에 무엇이 있다면, 업데이트 페이지가 열립니다.
        if (Input.GetKeyDown(KeyCode.Tab) && !string.IsNullOrEmpty(serverData.patchUrl))
            Application.OpenURL(serverData.patchUrl);
    }

    private enum PROCESS
    {
        CheckUpdate,
        PatchDownload, Validation, ApplyPatch,
        LoadData
    }
    private enum RESULT
    {
        Processing,Success, Fail, Error,
    }
}
