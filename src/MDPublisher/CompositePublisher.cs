/*
 * Presents several metadata publishers as one. Queries succeed if any member agrees, and
 * extraction runs each member in order into the shared list. During extraction the composite makes
 * itself every member's error handler, passing errors on to its own handler when one is set and
 * dropping them otherwise.
 */
using System;
using System.Collections;
using ESRI.ArcGIS.Geodatabase;
namespace ESRI.ArcGIS.GpMetadataFunctions.MDPublisher
{
	class CompositePublisher : IMetadataPublisher, IMetadataPublishErrors
	{
		private IMetadataPublishErrors errorHandler = null;
		private IMetadataDatasetFactory factory = null;
		private IList pubList = new ArrayList();

		public CompositePublisher(IMetadataPublisher[] publishers)
		{
			for(int i = 0; i < publishers.Length; i++ )
			{
				this.pubList.Add(publishers[i]);
			}
		}

		//perform all methods of IMetadataPublisher on all publishers in pubList

		public bool CanExtract(object[] sources)
		{
			for(int i = 0; i < pubList.Count; i++ )
			{
				// Stops at the first publisher that returns true.
				if(((IMetadataPublisher)pubList[i]).CanExtract(sources)) return true;
			}
			return false;
		}

		public bool SetExtract(object[] sources)
		{
			bool ret = false;
			for(int i = 0; i < pubList.Count; i++ )
			{
				// Unlike CanExtract, every publisher's SetExtract runs, even after one has
				// returned true.
				if(((IMetadataPublisher)pubList[i]).SetExtract(sources)) ret = true;
			}
			return ret;
		}

		public void ExtractDatasets(IList mdDatasets)
		{
			for(int i = 0; i < pubList.Count; i++ )
			{
				((IMetadataPublisher)pubList[i]).ErrorHandler = this;
				((IMetadataPublisher)pubList[i]).ExtractDatasets(mdDatasets);
			}
		}

		
		//Methods of IMetadataPublishErrors are pass through methods to the parent error handler

		public IMetadataPublishErrors ErrorHandler 
		{
			get { return this.errorHandler; }
			set { this.errorHandler = value; }
		}

		public IMetadataDatasetFactory MetadataDatasetFactory 
		{
			get { return this.factory; }
			set 
			{ 
				// The factory is pushed only to members already in the list; since the list is
				// filled in the constructor, that means all of them.
				this.factory = value; 
				//set factories for all publishers
				for (int i = 0; i < pubList.Count; i++)
				{
					((IMetadataPublisher)pubList[i]).MetadataDatasetFactory = value;
				}
			}
		}

		public void InvalidSource(Object o)
		{
			if(this.errorHandler!=null)
			{
				this.errorHandler.InvalidSource(o);
			}
		}

		public void UnableToWritePublishedDocID()
		{
			if(this.errorHandler!=null)
			{
				this.errorHandler.UnableToWritePublishedDocID();
			}
		}
	}

}
