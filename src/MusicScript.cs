/*
 * Plays background music by picking a random clip name from songsFile, one name per line, loading
 * it from Resources/Music, and picking another whenever the source stops. When oug is set, Update
 * replays ougSong instead. Nothing plays if "MusicStop" is 1, because the list is then never
 * built.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicScript : MonoBehaviour
{
    public AudioClip ougSong;
    public TextAsset songsFile;
    public bool oug;

    private float musicVol;

    private bool musicOn;

    private AudioSource source;

    private List<string> songs;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
    }

    void Start()
    {
        musicOn = true;
        if (PlayerPrefs.HasKey("MusicStop"))
            if (PlayerPrefs.GetInt("MusicStop") == 1)
                musicOn = false;

        if (PlayerPrefs.HasKey("MusicVol"))
        {
            musicVol = PlayerPrefs.GetFloat("MusicVol");
            source.volume = musicVol;
        }

        if (musicOn)
        {
            initMusic();
            playRandomSong();
        }
        
    }

    private void Update()
    {
        if (!source.isPlaying && musicOn)
        {
            if (oug)
            {
                // The scale multiplies the source's volume, which holds the music volume, so ougSong
                // plays at 1.2 times it. For example, 0.3 becomes 0.36.
                source.PlayOneShot(ougSong, 1.2f);
            } 
            else
            {
                playRandomSong();
            }
            
        }
    }

    private void playRandomSong()
    {
        // Random.Range with int bounds excludes the upper one, so the index runs from 0 to Count -
        // 1.
        string song = songs[Random.Range(0, songs.Count)];

        // The trailing '\r' from files with Windows line endings is removed before the path is
        // built.
        source.clip = Resources.Load("Music/" + song.Replace("\r", "")) as AudioClip;

        source.Play();
    }

    private void initMusic()
    {
        songs = new List<string>();

        songs.AddRange(songsFile.text.Split('\n'));
    }
}
