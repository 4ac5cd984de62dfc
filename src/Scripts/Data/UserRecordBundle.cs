/// <summary> 유저 기록을 로컬 DB에 저장하고 불러오기 위함 </summary>
public class UserRecordBundle : SaveBundle<UserRecord>
{
}
