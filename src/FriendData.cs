/*
 * Serializable nickname and rating pair; Clone returns a new FriendData carrying both field
 * values.
 */
using System;

[Serializable]
public class FriendData : ICloneable
{
    public string nickname;
    public int rating;

    public FriendData()
    {
        
    }

    public FriendData(string nickname, int rating)
    {
        this.rating   = rating;
        this.nickname = nickname;
    }

    public object Clone()
    {
        return new FriendData(nickname, rating);
    }
}
