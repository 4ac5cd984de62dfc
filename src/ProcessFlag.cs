/// <summary>
/// UpdateFlag.txt 에 숫자로 기록하는 업데이트 진행 상태
/// 런처가 업데이트를 마치면 1 을 기록함
/// </summary>
public enum ProcessFlag
{
    Init = 0,
}
