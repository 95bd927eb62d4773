/*
 * Cycles one shared frame sprite across every registered Image, with an extra "off" position in
 * which all of them are hidden. Images join and leave through AddImage and RemoveImage, and they
 * reach this object through the static Instance set in Awake. The Menu key steps forward through
 * the frames and Escape steps back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProfileFrameTest : MonoBehaviour
{
    #region Fields

    public static ProfileFrameTest Instance;

    public List<Sprite> Frames;
    public List<Image> frameImages;

    /// <summary>
    /// Index into Frames, or -1 for no frame, in which case the images are hidden instead of
    /// showing a sprite.
    /// </summary>
    public int currentImage = -1;
    #endregion Fields

    #region Methods

    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Menu))
        {
            NextFrame();
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            PreviousFrame();
        }
    }

    public void AddImage(Image newImage)
    {
        // A newly added image gets the current state at once, so it matches the images already in
        // the list.
        if(currentImage == -1)
        {
            newImage.gameObject.SetActive(false);
        }
        else
        {
            newImage.gameObject.SetActive(true);
            newImage.sprite = Frames[currentImage];
        }
            
        frameImages.Add(newImage);
    }

    public void RemoveImage(Image imageToRemove)
    {
        frameImages.Remove(imageToRemove);
    }

    public void NextFrame()
    {
        currentImage++;
        // Wraps past the last frame to -1: with 3 frames the order is -1, 0, 1, 2, then -1 again.
        if(currentImage>= Frames.Count)
        {
            currentImage = -1;
        }
        
        foreach(var image in frameImages)
        {
            if (currentImage == -1)
            {
                image.gameObject.SetActive(false);
            }
            else
            {
                image.gameObject.SetActive(true);
                image.sprite = Frames[currentImage];
            }
        }
    }

    public void PreviousFrame()
    {
        currentImage--;
        // From -1 the index drops to -2 and wraps to the last frame, so with 3 frames, going back
        // from -1 shows index 2.
        if (currentImage < -1)
        {
            currentImage = Frames.Count - 1;
        }
        foreach (var image in frameImages)
        {
            if (currentImage == -1)
            {
                image.gameObject.SetActive(false);
            }
            else
            {
                image.gameObject.SetActive(true);
                image.sprite = Frames[currentImage];
            }
        }
    }
    #endregion Methods
}
