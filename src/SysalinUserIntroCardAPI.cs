/*
 * Data holders for intro card sections: lists of bios, videos and slide shows. Each item carries
 * an id, a title and an Order from IOrderedSection that is used to arrange them.
 */
using System.Collections.Generic;

public class SectionDetails
{
	public List<Bio> bioList = new List<Bio>();
	public List<Video> videoList = new List<Video>();
	public List<SlideShow> slideShowList = new List<SlideShow>();
}

public class Bio : IOrderedSection
{
	public string title;
	public string description;
	public string id;
	public System.Enum type;
	public int Order { get; set; }
}

public class Video : IOrderedSection
{
	public string title;
	public string videoLink;
	public string id;
	public int Order { get; set; }
}

public class SlideShow : IOrderedSection
{
	public string title;
	public List<string> imagesLink;
	public string id;
	public int Order { get; set; }
}
