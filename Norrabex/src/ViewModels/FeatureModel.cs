/*
 * Plain data item pairing a numeric id with an image string and its caption text.
 */
namespace Norrabex.ViewModels
{
    public class FeatureModel
    {
        public int Id { get; set; }
        public string FurryImage { get; set; }
        public string ImageText { get; set; }
    }
}
