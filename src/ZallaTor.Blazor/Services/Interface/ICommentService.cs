/*
 * Reads comments by Guid or by integer customer id and posts a new one; posting may return null.
 */
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Interface
{
    public interface ICommentService
    {
        Task<List<CommentDto>> GetComments(Guid id);
        Task<List<CommentDto>> GetCommentsByCustomerId(int id);
        Task<CommentDto?> PostComment(PostCommentRequestDto comment);
    }
}
