/*
 * Wraps the comment endpoints through IProxy. Two GETs fetch comment lists, one by a Guid id and
 * one by an int customer id, and one POST creates a comment from a PostCommentRequestDto and
 * returns the resulting CommentDto.
 */
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class CommentService : ICommentService
    {
        private readonly IProxy _proxy;

        public CommentService(IProxy proxy)
        {
            _proxy = proxy;
        }

        public async Task<List<CommentDto>> GetComments(Guid id)
        {
            // The Guid goes straight into the path. Customer lookups use the separate byCustomerId
            // route below because those ids are ints.
            return await _proxy.GetAsync<List<CommentDto>>($"comment/{id}");
        }

        public async Task<List<CommentDto>> GetCommentsByCustomerId(int id)
        {
            return await _proxy.GetAsync<List<CommentDto>>($"comment/byCustomerId/{id}");
        }

        public async Task<CommentDto> PostComment(PostCommentRequestDto comment)
        {
            return await _proxy.PostAsync<CommentDto,PostCommentRequestDto>($"comment", comment);
        }
    }
}
