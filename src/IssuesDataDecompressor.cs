using System;

using System.IO;

namespace nuitrack
{
	/// @cond NODOC
	class IssuesDataDecompressor
	{
		enum IssueId {
			FRAME_BORDER_ISSUE = 0, /// are objects outside the frame or not
			OCCLUSION_ISSUE = 1   /// are objects closed or not
		}
		
		public IssuesDataDecompressor()
		{

		}

		public void Decompress(ref byte[] bytes, out WirelessIssuesData data, out UInt64 timeStamp)
		{
			//Initialize null
			data = null;
			timeStamp = 0;

			//If input array is empty then break
			if (bytes.Length == 0)
			{
				return;
			}

			WirelessIssuesData issuesData = new WirelessIssuesData();

			int globalIssueCount;
			int userIssueCount;

			using (MemoryStream memoryStream = new MemoryStream(bytes))
			using (CompressedReader reader = new CompressedReader(memoryStream))
			{
				// Read TimeStamp
				timeStamp = reader.ReadUInt64();

				// Read Global Issues
				{
					// Read count Global Issues
					globalIssueCount = reader.ReadByte();

					for (int iterator = 0; iterator < globalIssueCount; iterator++)
					{
						// Read issue id
						IssueId issue_id = (IssueId)reader.ReadByte();

						if (issue_id == IssueId.FRAME_BORDER_ISSUE)
						{
							// a global frame border issue carries no flags
							issuesData.AddIssue(new issues.FrameBorderIssue(false, false, false));
						}
						else if (issue_id == IssueId.OCCLUSION_ISSUE)
						{
							issuesData.AddIssue(new issues.OcclusionIssue());
						}
					}
				
				}// !Read Global Issues

				// Read User Issues
				{
					// Read count user issues
					userIssueCount = reader.ReadByte();

					for (int iterator = 0; iterator < userIssueCount; iterator++)
					{
						//Read user id
						int user_id = reader.ReadByte();

						//Read issue id
						IssueId issue_id = (IssueId)reader.ReadByte();

						// Read IssueType
						if (issue_id == IssueId.FRAME_BORDER_ISSUE)
						{
							// if issue type is frame border then read frame border packed issue 
							PackedFrameBorderIssue packedFrameBorderIssue = reader.ReadPackedFrameBorderIssue();

							issues.FrameBorderIssue frameBorderIssue;
							packedFrameBorderIssue.fillIssue(out frameBorderIssue);

							//Write issue in data array
							issuesData.AddUserIssue(frameBorderIssue, user_id);
						}
						else if (issue_id == IssueId.OCCLUSION_ISSUE)
						{
							// if issue type is occlusion then write empty occlusion issue 
							issues.OcclusionIssue occlusionIssue = new issues.OcclusionIssue();

							//Write occlusion issue in data array
							issuesData.AddUserIssue(occlusionIssue, user_id);
						}

					}

				}// !Read User Issues

			}

			data = issuesData;
		}
	}
	/// @endcond
}
