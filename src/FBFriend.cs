/*
 * Holds a friend's id and name; the constructor leaves photoUrl null.
 */
using UnityEngine;
using UnityEngine.UI;

public class FBFriend
{
    public string id;
    public string name;
    public string photoUrl;

    public FBFriend(string id,string name)
    {
        this.id = id;
        this.name = name;
    }

}
