/*
 * Switches between and looks up localized strings held in the application's merged resource
 * dictionaries. LoadLanguage finds the already merged dictionary for the culture, falling back to
 * en-US, and moves it to the end of the list. FindString resolves a key against the application
 * resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace iDetector
{
    class StringResource
    {
        public static void LoadLanguage(String Culture)
        {
            List<ResourceDictionary> dictList = new List<ResourceDictionary>();
            foreach (ResourceDictionary d in Application.Current.Resources.MergedDictionaries)
            {
                dictList.Add(d);
            }

            // For example, culture "de-DE" looks for the source
            // "Resources\StringResource.de-DE.xaml". The match is exact.
            String requestedCulture = String.Format("Resources\\StringResource.{0}.xaml", Culture);
            ResourceDictionary resourceDictionary = dictList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            if (resourceDictionary == null)
            {
                requestedCulture = "Resources\\StringResource.en-US.xaml";
                resourceDictionary = dictList.FirstOrDefault(d => d.Source.OriginalString.Equals(requestedCulture));
            }

            if (resourceDictionary != null)
            {
                // Removing and re-adding moves the dictionary to the end, and later merged
                // dictionaries win key lookups. Nothing changes if neither dictionary is merged.
                Application.Current.Resources.MergedDictionaries.Remove(resourceDictionary);
                Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
            }
        }

        public static String FindString(System.Object resourcekey)
        {
            object result = Application.Current.TryFindResource(resourcekey);
            if (result == null)
            {
                // For a missing key, a string key comes back as its own text and any other key
                // gives null.
                return resourcekey as string;
            }
            else
            {
                return result.ToString();
            }
        }
    }
}
